using System;

namespace TypingFireworks
{
    public enum EffectStyle
    {
        Fireworks = 0,
        Manga = 1,
        Sakura = 2,
        Pixel = 3,
        Slash = 4
    }

    /// <summary>
    /// The burst-look catalog: menu names and stable config keys for each style.
    /// </summary>
    public static class EffectStyles
    {
        /// <summary>
        /// All, Names and StyleKeys are indexed by the enum's numeric value, so each must list the
        /// styles in the enum's order, 0 to 4.
        /// </summary>
        public static readonly EffectStyle[] All =
            { EffectStyle.Fireworks, EffectStyle.Manga, EffectStyle.Sakura, EffectStyle.Pixel, EffectStyle.Slash };

        static readonly string[] Names =
            { "폭죽", "만화 효과음", "벚꽃", "픽셀", "칼자국" };

        // Stable config identifiers, independent of menu wording.
        static readonly string[] StyleKeys =
            { "fireworks", "manga", "sakura", "pixel", "slash" };

        public static string Key(EffectStyle s) { return StyleKeys[(int)s]; }
        public static string Name(EffectStyle s) { return Names[(int)s]; }

        /// <summary>
        /// Matching ignores case. An unknown or null key yields Fireworks and false.
        /// </summary>
        public static bool TryParse(string key, out EffectStyle style)
        {
            for (int i = 0; i < StyleKeys.Length; i++)
            {
                if (string.Equals(StyleKeys[i], key, StringComparison.OrdinalIgnoreCase))
                { style = All[i]; return true; }
            }
            style = EffectStyle.Fireworks;
            return false;
        }
    }
}
