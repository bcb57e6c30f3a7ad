using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace XnaGame.Tests
{
    [Collection("Game")]
    public class BuildingTests
    {
        readonly GameFixture fixture;

        public BuildingTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        // A town's buildings collide through their mesh-name tags: [BK][H00] walls stop gunmen and
        // bullets, and an [H01] pane is glass, whose shot deletes its volume and with it its visual;
        // deleting the first volume removes that one, as with any other.
        [Fact]
        public void EveryBuildingHasBlockingWallsAndGlassThatBreaks()
        {
            GameApp game = fixture.Game;
            fixture.Do(() =>
            {
                for (int part = 0; part < 60; part++)
                {
                    game.Res.LoadWorldResources(part);
                    BoundingBoxTree tree = new BoundingBoxTree(game.Res.Building[part], Matrix.Identity);
                    VolumeBox[] volumes = tree.Volumes.Take(tree.VolumeCount).ToArray();
                    Assert.Contains(volumes, v => v.Block && v.HitValue == 0);
                    int visuals = tree.VisualLevel.Sum(l => l.Count);
                    tree.DeleteVolume(Array.FindIndex(volumes, v => !v.Block && v.HitValue == 1));
                    Assert.Equal(visuals - 1, tree.VisualLevel.Sum(l => l.Count));

                    tree = new BoundingBoxTree(game.Res.Building[part], Matrix.Identity);
                    tree.DeleteVolume(0);
                    Assert.Equal(volumes.Skip(1).Select(v => v.MeshIndex).OrderBy(i => i),
                        tree.Volumes.Take(tree.VolumeCount).Select(v => v.MeshIndex).OrderBy(i => i));
                }
            });
        }
    }
}
