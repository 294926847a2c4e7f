using System.Drawing;
using System.Linq;
using Xunit;

namespace TypingFireworks.Tests
{
    public class GlyphCacheTests
    {
        readonly GlyphCache glyphs = new GlyphCache();

        [Fact]
        public void A_glyph_breaks_into_shards_or_a_grid_of_blocks_and_is_kept()
        {
            // The last argument 0 gives shards, 2 to 7 of them, and the same arguments return the
            // same cached object.
            GlyphArt art = glyphs.Glyph("W", 40, 3, 0);
            Assert.InRange(art.Pieces.Count, 2, 7);
            Assert.Same(art, glyphs.Glyph("W", 40, 3, 0));

            // With 4 as the last argument the glyph is cut into blocks: at most 16, each no wider
            // than a quarter of the whole plus one pixel.
            GlyphArt grid = glyphs.Glyph("W", 40, 3, 4);
            Assert.InRange(grid.Pieces.Count, 5, 16);
            Bitmap whole = grid.Whole.Image;
            foreach (GlyphPiece p in grid.Pieces)
            {
                Assert.True(p.Sprite.Image.Width <= whole.Width / 4 + 1);
                Assert.True(System.Math.Abs(p.OffX) < whole.Width / 2.0);
            }
            // Every drawn pixel lands in exactly one piece.
            Assert.Equal(Opaque(whole), grid.Pieces.Sum(p => Opaque(p.Sprite.Image)));
        }

        [Fact]
        public void Text_that_draws_nothing_gives_null()
        {
            // A space draws no pixels, so there is nothing to cache or break.
            Assert.Null(glyphs.Glyph(" ", 40, 3, 0));
            Assert.Null(glyphs.Text("", 40, Color.Red, Color.White, Color.Black));
            Assert.NotNull(glyphs.Text("MAX!!", 40, Color.Red, Color.White, Color.Black));
        }

        static int Opaque(Bitmap b)
        {
            int n = 0;
            for (int y = 0; y < b.Height; y++)
                for (int x = 0; x < b.Width; x++)
                    if (b.GetPixel(x, y).A > 0) n++;
            return n;
        }
    }
}
