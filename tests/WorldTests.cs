using System.Drawing;
using Xunit;

namespace TypingFireworks.Tests
{
    public class WorldTests
    {
        readonly World world = new World();

        [Fact]
        public void A_freeze_holds_all_but_unfrozen_particles_and_the_longest_wins()
        {
            var held = new Particle { Vx = 100, Life = 1, Delay = 0.05 };
            var free = new Particle { Vx = 100, Life = 1, Unfrozen = true };
            world.Add(held);
            world.Add(free);
            // The shorter second freeze does not cut the longer first one short.
            world.Freeze(0.2);
            world.Freeze(0.1);
            Assert.Equal(0.2, world.FreezeLeft);

            // While frozen, the held particle neither moves nor counts down its delay; the
            // unfrozen one moves 100 × 0.1 = 10.
            world.Step(0.1);
            Assert.Equal(0, held.X);
            Assert.Equal(0.05, held.Delay, 6);
            Assert.Equal(10, free.X, 6);

            // The freeze ends after the second step; the third uses up the 0.05 delay without
            // moving the particle, so it moves only in the fourth.
            world.Step(0.1);
            world.Step(0.1);
            Assert.True(held.Delay <= 0);
            Assert.Equal(0, held.X);
            world.Step(0.1);
            Assert.Equal(10, held.X, 6);
        }

        [Fact]
        public void A_particle_moves_falls_slows_turns_pops_and_fades()
        {
            var p = new Particle { Vx = 100, Gravity = 50, Drag = 1, Spin = 2, Life = 1, Scale0 = 3, PopTime = 0.5 };
            Assert.Equal(1.0, p.Alpha);
            Assert.Equal(3, p.Scale);
            world.Add(p);
            world.Step(0.25);
            // Drag decays the speed as e^(−drag·t), here 100·e^−0.25 × 0.25 ≈ 19.47; gravity gives
            // 50 × 0.25 × 0.25 = 3.125; spin gives 2 × 0.25 = 0.5; the scale goes from 3 to 1 over
            // PopTime 0.5, so it is 2 halfway.
            Assert.Equal(100 * System.Math.Exp(-0.25) * 0.25, p.X, 6);
            Assert.Equal(50 * 0.25 * 0.25, p.Y, 6);
            Assert.Equal(0.5, p.Angle, 6);
            Assert.Equal(2, p.Scale, 6);
            world.Step(0.5);
            Assert.Equal(1, p.Scale);
            Assert.True(p.Alpha < 1);
            // 0.25 + 0.5 + 0.3 = 1.05 is past the life of 1, so the particle is gone.
            world.Step(0.3);
            Assert.Empty(world.Particles);
        }

        [Fact]
        public void Tags_clips_shake_and_sweep_act_on_the_whole_picture()
        {
            world.Add(new Particle { Tag = 2, Life = 1 });
            // ClipNew applies only to particles added while it is set.
            world.ClipNew = new RectangleF(0, 0, 100, 100);
            world.Add(new Particle { Tag = 3, Life = 1 });
            world.ClipNew = RectangleF.Empty;
            Assert.True(world.Particles[0].Clip.IsEmpty);
            Assert.Equal(100, world.Particles[1].Clip.Width);
            world.RemoveTag(2);
            Assert.Single(world.Particles);

            // Shake 10 over 1 s falls off evenly, so half a second leaves 5.
            world.Shake(10, 1);
            world.Step(0.5);
            Assert.Equal(5, world.ShakeLeft(), 6);

            world.Particles.Clear();
            // A sweep keeps the world busy with no particles until its 1 s has passed.
            world.StartSweep(new RectangleF(0, 0, 100, 100), 1);
            Assert.False(world.Idle);
            world.Step(1.1);
            Assert.True(world.Idle);
        }
    }
}
