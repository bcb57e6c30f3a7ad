using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XnaUtility;
using Xunit;

namespace XnaGame.Tests
{
    /// <summary>
    /// Playing a town (J11) and its pause menu (J16), reached from the main menu with the
    /// controller keys. The outlaws are stood down on arrival as the game downs a gunman (not
    /// enabled, not a collider), so that only the ones a test wakes take part; gunmen are placed
    /// with SetPositionYaw as the game places them.
    /// </summary>
    [Collection("Game")]
    public class TownTests
    {
        readonly GameFixture f;

        public TownTests(GameFixture fixture)
        {
            f = fixture;
        }

        XObjectPool Pool => f.Game.GData.Objects3D;
        GunmanHuman Player => Pool.Item[0] as GunmanHuman;
        GunmanAI Outlaw => (GunmanAI)Pool.Item[4];
        Vector3 Camera => f.Game.AudioManager.Listener.Position;

        /// <summary>Main menu, New Game, Start, and A on the tactical map.</summary>
        void EnterTown()
        {
            MainMenu menu = f.Screen<MainMenu>();
            int newGame = 1;
            f.Do(() => { menu.flagUpdateMenuEntries = true; newGame += f.Game.GData.SaveSlotExists(0) ? 1 : 0; });
            f.Until(() => menu.IsActive);
            f.Choose(menu, newGame);
            f.Until(() => f.Active<NewGame>());
            f.Press(Keys.D1);
            f.Until(() => f.Active<TacticalMap>(), 120);
            f.Press(Keys.D1);
            f.Until(() => f.Active<World>() && Player != null, 120);
            f.Do(() =>
            {
                for (int i = 4; i < Pool.MobileCount; i++)
                    Pool.Item[i].Enabled = Pool.Item[i].Collider = false;
            });
            // The town has faded in and the camera has swung out behind the player.
            Vector3 last = Vector3.Zero;
            int settled = 0;
            f.Until(() =>
            {
                settled = f.Screen<World>().State == ScreenState.Active && Vector3.Distance(Camera, last) < 1 ? settled + 1 : 0;
                last = Camera;
                return settled == 3;
            });
        }

        /// <summary>Holds the controller keys until the condition holds, then lets go.</summary>
        void HoldUntil(Func<bool> condition, params Keys[] keys)
        {
            f.Do(() => f.Keys = new KeyboardState(keys));
            f.Until(condition);
            f.Do(() => f.Keys = new KeyboardState());
        }

        static void Place(Gunman gunman, Vector3 at, Vector3 facing)
        {
            gunman.SetPositionYaw(new Vector3(at.X, 80, at.Z), MathHelper.ToDegrees(XMath.VectorYaw(facing)));
        }

        static void Wake(Gunman outlaw)
        {
            outlaw.Enabled = outlaw.Collider = true;
        }

        /// <summary>
        /// The first building with no hitching post on its window's side (right): its window pane
        /// ([H01]), the way its front faces, and the middle of its front wall, clear of the door,
        /// the window and the posts.
        /// </summary>
        Building Front(out Vector3 pane, out Vector3 front, out Vector3 wall)
        {
            City city = f.Game.GData.CityList[f.Game.GData.CitySelected];
            int first = Enumerable.Range(0, Pool.Buildings).First(i => city.ObjBuilding[i].HorseTTRight == 0);
            Building building = (Building)Pool.Item[Pool.MobileCount + 1 + first];
            BoundingBoxTree tree = building.BoxTree;
            BoundingBox box = tree.Volumes.Take(tree.VolumeCount).First(v => v.HitValue == 1).BB;
            Vector3 size = box.Max - box.Min;
            pane = (box.Min + box.Max) / 2;
            front = size.X < size.Z ? Vector3.UnitX : Vector3.UnitZ;
            if (Vector3.Dot(pane - building.Position, front) < 0)
                front = -front;
            Vector3 side = Vector3.Cross(front, Vector3.Up);
            wall = pane - side * Vector3.Dot(pane - building.Position, side);
            return building;
        }

        /// <summary>Draws the right gun with the right trigger.</summary>
        void Draw()
        {
            f.Press(Keys.C);
            f.Until(() => Player.AnimationManager.ArmAnimation[0] == BipedArmAnimation.Aim);
        }

        /// <summary>
        /// Pulls the right trigger and waits for the round to leave the cylinder, which it must not
        /// do in the first half of the fire clip.
        /// </summary>
        void Fire()
        {
            int ammo = 0;
            f.Do(() => ammo = Player.GunAmmo[0]);
            HoldUntil(() =>
            {
                BipedAnimationManager arms = Player.AnimationManager;
                if (arms.ArmAnimation[0] == BipedArmAnimation.Fire1 && arms.Arm[0].PerPosition < 0.5f)
                    Assert.Equal(ammo, Player.GunAmmo[0]);
                return Player.GunAmmo[0] < ammo;
            }, Keys.C);
        }

        // J11 moving: scheme A walks and strafes relative to the body, turns and pitches the aim
        // with the right stick; scheme B walks where the stick points from the camera. The camera
        // follows, and the D-pad turns it.
        [Fact]
        public void MovingStrafingTurningAndAimingInBothSchemesWithTheCameraFollowing()
        {
            EnterTown();
            try
            {
                Vector3 start = Vector3.Zero, camera = Vector3.Zero, forward = Vector3.Zero;
                float yaw = 0, azimuth = 0;
                f.Do(() => { start = Player.Position; camera = Camera; forward = Player.WorldMatrix.Forward; yaw = Player.Yaw; });
                HoldUntil(() => Player.AnimationManager.LegsAnimation == BipedLegsAnimation.Walk
                    && Vector3.Dot(Player.Position - start, forward) > 150, Keys.W);
                f.Do(() => Assert.True(Vector3.Dot(Camera - camera, forward) > 0));

                f.Do(() => start = Player.Position);
                HoldUntil(() => Player.AnimationManager.LegsAnimation == BipedLegsAnimation.Strafe
                    && Vector3.Dot(Player.Position - start, Vector3.Cross(forward, Vector3.Up)) > 50, Keys.D);
                f.Do(() => Assert.Equal(yaw, Player.Yaw));

                HoldUntil(() => MathHelper.WrapAngle(yaw - Player.Yaw) > 0.5f, Keys.L);
                HoldUntil(() => Player.AnimationManager.AimRot < -0.5f, Keys.I);
                f.Do(() => azimuth = f.Game.GData.CameraAzimuth);
                HoldUntil(() => MathHelper.WrapAngle(f.Game.GData.CameraAzimuth - azimuth) > 0.3f, Keys.H);

                f.Do(() => { f.Game.GData.Options.ControlMethod[0] = 1; start = Player.Position; camera = Camera - start; });
                HoldUntil(() => Player.AnimationManager.LegsAnimation == BipedLegsAnimation.Walk
                    && Vector3.Dot(Player.Position - start, new Vector3(camera.X, 0, camera.Z)) > 100, Keys.S);
            }
            finally
            {
                f.Do(() => f.Game.GData.Options.ControlMethod[0] = 0);
                f.ToMainMenu();
            }
        }

        // J11 firing: the round leaves from the gunman along his aim; a wall takes it, a pane
        // breaks and is gone, a gunman is hurt. Shots and hits are counted.
        [Fact]
        public void AShotHitsAWallBreaksGlassOrHurtsAGunman()
        {
            EnterTown();
            try
            {
                Vector3 pane = Vector3.Zero, front = Vector3.Zero, wall = Vector3.Zero;
                Building building = null;
                int volumes = 0;
                f.Do(() =>
                {
                    building = Front(out pane, out front, out wall);
                    volumes = building.BoxTree.VolumeCount;
                    Place(Player, wall + front * 300, -front);
                });
                Draw();
                Fire();
                f.Do(() =>
                {
                    Assert.Equal(0, CollisionManager.HData.HitValue);
                    Assert.InRange(Vector3.Dot(CollisionManager.HData.HitPosition - pane, front), -3, 3);
                    Assert.Equal(1, f.Game.GData.Player[0].Stats.Shots);
                });

                // Aimed 30 degrees up from 100 units away, the round meets the pane (y 110 to 210).
                HoldUntil(() => Player.AnimationManager.AimRot <= -0.52f, Keys.I);
                f.Do(() => Place(Player, pane + front * 100, -front));
                Fire();
                f.Do(() =>
                {
                    Assert.Equal(1, CollisionManager.HData.HitValue);
                    Assert.Equal(volumes - 1, building.BoxTree.VolumeCount);
                    Assert.DoesNotContain(building.BoxTree.Volumes.Take(building.BoxTree.VolumeCount), v => v.HitValue == 1);
                });

                f.Do(() =>
                {
                    Vector3 side = Vector3.Cross(front, Vector3.Up);
                    Place(Player, wall + front * 300, side);
                    Place(Outlaw, wall + front * 300 + side * 100, -side);
                    Wake(Outlaw);
                });
                Fire();
                f.Do(() =>
                {
                    Assert.Equal(-1, CollisionManager.HData.HitValue);
                    Assert.True(Outlaw.Health < 100);
                    Assert.Equal(1, f.Game.GData.Player[0].Stats.Hits);
                });

                // Bullet holes: a full ring drops its oldest hole, not all of them.
                f.Do(() =>
                {
                    DecalSystem holes = new DecalSystem(f.Game.GraphicsDevice, 2);
                    holes.AddDecal(Matrix.Identity);
                    holes.AddDecal(Matrix.Identity);
                    Matrix identity = Matrix.Identity;
                    Assert.True(Drawn(() => holes.Draw(ref identity, ref identity)) > 0);
                });
            }
            finally
            {
                f.ToMainMenu();
            }
        }

        // J11 gun handling: fanning fires a round per stroke; the empty gun clicks and reloads by
        // itself, a round at a time from the belt; Y reloads, B holsters, the left trigger draws
        // and fires the left gun, and X spends a first-aid kit for 20 health.
        [Fact]
        public void FanningDryFireAutoReloadReloadHolsterTheLeftGunAndFirstAid()
        {
            EnterTown();
            try
            {
                Draw();
                bool fanned = false;
                int ammo = -1, belt = 0;
                HoldUntil(() =>
                {
                    fanned |= Player.AnimationManager.ArmAnimation[0] == BipedArmAnimation.Fanning;
                    if (Player.Loading)
                    {
                        ammo = Player.GunAmmo[0];
                        belt = Player.Ammo45 + ammo;
                    }
                    return Player.Loading;
                }, Keys.E, Keys.C);
                Assert.True(fanned);
                Assert.Equal(0, ammo);
                f.Until(() =>
                {
                    Assert.InRange(Player.GunAmmo[0] - ammo, 0, 1);
                    ammo = Player.GunAmmo[0];
                    Assert.Equal(belt, Player.Ammo45 + ammo);
                    return !Player.Loading;
                });
                f.Do(() => Assert.Equal(BipedArmAnimation.Aim, Player.AnimationManager.ArmAnimation[0]));
                Assert.Equal(6, ammo);

                Fire();
                f.Press(Keys.D4);
                f.Until(() => !Player.Loading && Player.GunAmmo[0] == 6);
                f.Do(() => Assert.Equal(belt - 7, Player.Ammo45));

                f.Press(Keys.D2);
                f.Until(() => Player.AnimationManager.ArmAnimation[0] == BipedArmAnimation.Empty);
                f.Press(Keys.Z);
                f.Until(() => Player.AnimationManager.ArmAnimation[1] == BipedArmAnimation.Aim);
                f.Press(Keys.Z);
                f.Until(() => Player.GunAmmo[1] == 5);

                f.Do(() => Player.Health = 50);
                f.Press(Keys.D3);
                f.Do(() => { Assert.Equal(70, Player.Health); Assert.Equal(11, Player.FAK); });
            }
            finally
            {
                f.ToMainMenu();
            }
        }

        // J11 outlaws: one up the main street (the road every town runs from the player's start)
        // sees the player, walks up and shoots; another, facing away, turns to a shot it hears.
        // Downed, an outlaw falls through his death clip and leaves a crate the player walks over
        // to collect.
        [Fact]
        public void OutlawsSeeMoveShootBackAndDropACrateWhenDowned()
        {
            EnterTown();
            try
            {
                Vector3 start = Vector3.Zero, ahead = Vector3.Zero;
                float distance = 0;
                GunmanAI listener = null;
                f.Do(() =>
                {
                    City city = f.Game.GData.CityList[f.Game.GData.CitySelected];
                    start = Player.Position;
                    Point cell = GameHelper.Coord3DToCityGrid(ref start);
                    int y = cell.Y;
                    while (y > cell.Y - 2 && city.Grid[cell.X, y - 1] == GridState.EMPTY_ROAD)
                        y--;
                    Point end = GameHelper.CityGridTo3D(cell.X, y);
                    ahead = Player.WorldMatrix.Forward;
                    Place(Outlaw, new Vector3(end.X, 0, end.Y), -ahead);
                    Wake(Outlaw);
                    distance = Vector3.Distance(Outlaw.Position, start);
                    listener = (GunmanAI)Pool.Item[5];
                    Place(listener, start - ahead * 800, -ahead);
                });
                f.Until(() => Outlaw.Target == Player && Outlaw.AnimationManager.LegsAnimation == BipedLegsAnimation.Walk);
                f.Until(() => Player.Health < 100);
                f.Do(() =>
                {
                    Assert.True(Vector3.Distance(Outlaw.Position, start) < distance);
                    Outlaw.Enabled = Outlaw.Collider = false;
                    Wake(listener);
                });
                Draw();
                Fire();
                f.Until(() => Vector3.Dot(listener.WorldMatrix.Forward, ahead) > 0.9f);

                int count = 0, supplies = 0;
                f.Do(() =>
                {
                    listener.Enabled = listener.Collider = false;
                    Place(Outlaw, start + ahead * 100, -ahead);
                    Wake(Outlaw);
                    Outlaw.Health = 1;
                    count = Pool.Count;
                    supplies = Player.Ammo45 + Player.FAK;
                });
                Fire();
                f.Until(() => Outlaw.AnimationManager.LegsAnimation == BipedLegsAnimation.Die);
                f.Until(() => !Outlaw.Enabled);
                f.Do(() => { Assert.Equal(count + 1, Pool.Count); Assert.IsType<SupplyBox>(Pool.Item[count]); });
                HoldUntil(() => Pool.Count == count, Keys.W);
                f.Do(() => Assert.True(Player.Ammo45 + Player.FAK > supplies));

                // Another outlaw in the line of sight, a wall just behind the player: the outlaw
                // still takes the player for his target.
                GunmanAI watcher = (GunmanAI)Pool.Item[6];
                f.Do(() =>
                {
                    Front(out Vector3 pane, out Vector3 front, out Vector3 wall);
                    Place(Player, wall + front * 100, front);
                    Place(listener, wall + front * 200, front);
                    listener.Collider = true;
                    Place(watcher, wall + front * 400, -front);
                    Wake(watcher);
                });
                f.Until(() => watcher.Target == Player);
            }
            finally
            {
                f.ToMainMenu();
            }
        }

        // Outlaws aim by the angle between two vectors, which is 0 for a vector and itself
        // however the cosine rounds.
        [Fact]
        public void TheAngleBetweenAVectorAndItselfIsZero()
        {
            Vector3 v = new Vector3(-1.4591622f, 4.4386225f, -3.9873354f);
            Vector2 w = new Vector2(-0.30455685f, -1.3978312f);
            Assert.Equal(0, XMath.VectorsAngle(v, v));
            Assert.Equal(0, XMath.VectorsAngle(ref w, ref w));
        }

        // The limits: X at full health spends no kit, a crate tops the belt up to 99 at most, and
        // one the player has no room for stays.
        [Fact]
        public void FirstAidAndCratesKeepToTheirLimits()
        {
            EnterTown();
            try
            {
                f.Press(Keys.D3);
                f.Do(() => Assert.Equal(12, Player.FAK));

                int count = 0;
                f.Do(() =>
                {
                    Player.Ammo45 = 95;
                    SupplyBox.Create(0, Player.Position, 12);
                    count = Pool.Count;
                });
                f.Until(() => Pool.Count == count - 1);
                f.Do(() =>
                {
                    Assert.Equal(99, Player.Ammo45);
                    SupplyBox.Create(0, Player.Position, 12);
                    count = Pool.Count;
                });
                f.Frames(30);
                f.Do(() => { Assert.Equal(count, Pool.Count); Assert.Equal(99, Player.Ammo45); });
            }
            finally
            {
                f.ToMainMenu();
            }
        }

        // J11 HUD, read off the drawn frame: the health bar is 84 pixels at full health, the
        // first-aid and reload prompts come up when due, the cylinder shows the rounds left, and
        // Back fades the stats panel in.
        [Fact]
        public void TheHudShowsHealthPromptsCylinderAndTheStatsPanel()
        {
            EnterTown();
            FrameGrab grab = new FrameGrab(f.Game);
            try
            {
                f.Do(() => f.Game.Components.Add(grab));
                Rectangle bar = new Rectangle(244, 104, 84, 1), prompt = new Rectangle(236, 60, 180, 30),
                    reload = new Rectangle(236, 155, 180, 30), cylinder = new Rectangle(209, 153, 27, 27),
                    stats = new Rectangle(160, 188, 200, 110);
                Color[] full = grab.Frame(f);
                Assert.InRange(grab.Count(full, bar, Green), 82, 84);

                f.Do(() => { Player.Health = 50; Player.GunAmmo[0] = Player.GunAmmo[1] = 1; });
                f.Frames(2);
                Color[] hurt = grab.Frame(f);
                Assert.InRange(grab.Count(hurt, bar, Green), 40, 43);
                Assert.True(grab.Count(hurt, prompt, Yellow) > grab.Count(full, prompt, Yellow) + 20);
                Assert.True(grab.Count(hurt, reload, Yellow) > grab.Count(full, reload, Yellow) + 20);
                Assert.True(grab.Count(hurt, cylinder, Light) < grab.Count(full, cylinder, Light));

                f.Press(Keys.D6);
                Color[] panel = grab.Frame(f);
                for (int i = 0; i < 30 && grab.Count(panel, stats, Yellow) <= grab.Count(hurt, stats, Yellow) + 50; i++)
                    panel = grab.Frame(f);
                Assert.True(grab.Count(panel, stats, Yellow) > grab.Count(hurt, stats, Yellow) + 50);
            }
            finally
            {
                f.Do(() => f.Game.Components.Remove(grab));
                f.ToMainMenu();
            }
        }

        /// <summary>How many pixels the drawing covers in a 64 x 64 target, both faces, no depth.</summary>
        int Drawn(Action draw)
        {
            GraphicsDevice device = f.Game.GraphicsDevice;
            RasterizerState rasterizer = device.RasterizerState;
            DepthStencilState depth = device.DepthStencilState;
            using (RenderTarget2D target = new RenderTarget2D(device, 64, 64))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.White);
                device.RasterizerState = RasterizerState.CullNone;
                device.DepthStencilState = DepthStencilState.None;
                draw();
                device.SetRenderTarget(null);
                device.RasterizerState = rasterizer;
                device.DepthStencilState = depth;
                Color[] pixels = new Color[64 * 64];
                target.GetData(pixels);
                return pixels.Count(c => c != Color.White);
            }
        }

        static bool Green(Color c) => c.G > 150 && c.G > c.B + 100;
        static bool Yellow(Color c) => c.R > 180 && c.G > 180 && c.B < 100;
        static bool Light(Color c) => c.R > 140 && c.G > 140 && c.B > 140;

        /// <summary>Copies the back buffer once a frame has been drawn.</summary>
        class FrameGrab : DrawableGameComponent
        {
            Color[] pixels;
            bool wanted;

            public FrameGrab(Game game)
                : base(game)
            {
                DrawOrder = int.MaxValue;
            }

            public Color[] Frame(GameFixture fixture)
            {
                fixture.Do(() => { pixels = null; wanted = true; });
                fixture.Until(() => pixels != null);
                return pixels;
            }

            public int Count(Color[] frame, Rectangle area, Func<Color, bool> match)
            {
                int width = GraphicsDevice.PresentationParameters.BackBufferWidth, count = 0;
                for (int y = area.Top; y < area.Bottom; y++)
                    for (int x = area.Left; x < area.Right; x++)
                        count += match(frame[y * width + x]) ? 1 : 0;
                return count;
            }

            public override void Draw(GameTime gameTime)
            {
                if (wanted)
                {
                    PresentationParameters size = GraphicsDevice.PresentationParameters;
                    pixels = new Color[size.BackBufferWidth * size.BackBufferHeight];
                    GraphicsDevice.GetBackBufferData(pixels);
                    wanted = false;
                }
            }
        }

        // J11 buildings: a wall stops the player; the upper floor and roof fade to a quarter while
        // they hide him from the camera, and come back after; each hitching post or trough stands
        // on the ground at its building's front corner (±180, 0, 510).
        [Fact]
        public void WallsBlockUpperFloorsFadeAndHitchingPostsStandAtTheirBuildings()
        {
            EnterTown();
            try
            {
                Vector3 pane = Vector3.Zero, front = Vector3.Zero, wall = Vector3.Zero, at = Vector3.Zero;
                Building building = null;
                f.Do(() =>
                {
                    building = Front(out pane, out front, out wall);
                    Place(Player, wall + front * 300, -front);
                });
                int still = 0;
                HoldUntil(() =>
                {
                    still = Vector2.Distance(new Vector2(Player.Position.X, Player.Position.Z), new Vector2(at.X, at.Z)) < 0.5f ? still + 1 : 0;
                    at = Player.Position;
                    return still == 5;
                }, Keys.W);
                Assert.True(Vector3.Dot(at - wall, front) > 40);

                // Just behind the building, seen from the camera, the line to it crosses the
                // upper floor.
                VisualLevel[] levels = building.BoxTree.VisualLevel;
                f.Do(() =>
                {
                    Vector3 toCamera = Camera - Player.Position;
                    toCamera.Y = 0;
                    toCamera.Normalize();
                    BoundingBox box = levels[0].BB;
                    Vector3 half = (box.Max - box.Min) / 2;
                    float edge = Math.Min(half.X / Math.Abs(toCamera.X), half.Z / Math.Abs(toCamera.Z));
                    Place(Player, (box.Min + box.Max) / 2 - toCamera * (edge + 60), toCamera);
                });
                f.Until(() => levels[1].Alpha == 0.25f && levels[2].Alpha == 0.25f);
                Assert.Equal(1, levels[0].Alpha);
                f.Do(() => Place(Player, wall + front * 300, -front));
                f.Until(() => levels[1].Alpha == 1 && levels[2].Alpha == 1);

                f.Do(() =>
                {
                    City city = f.Game.GData.CityList[f.Game.GData.CitySelected];
                    int posts = 0;
                    for (int i = 0; i < Pool.Buildings; i++)
                    {
                        Building b = (Building)Pool.Item[Pool.MobileCount + 1 + i];
                        BuildingData data = city.ObjBuilding[i];
                        foreach (float x in new[] { data.HorseTTRight > 0 ? 180f : 0, data.HorseTTLeft > 0 ? -180f : 0 }.Where(x => x != 0))
                        {
                            Vector3 corner = Vector3.Transform(new Vector3(x, 0, 510), b.WorldMatrix);
                            Assert.Contains(b.BoxTree.Volumes.Take(b.BoxTree.VolumeCount), v => v.BB.Min.Y == 0
                                && v.BB.Min.X <= corner.X && corner.X <= v.BB.Max.X && v.BB.Min.Z <= corner.Z && corner.Z <= v.BB.Max.Z);
                            posts++;
                        }
                    }
                    Assert.True(posts > 0);
                });
            }
            finally
            {
                f.ToMainMenu();
            }
        }

        // J16: Start pauses (and the music); Resume goes back. Options: Controls picks scheme B,
        // Gameplay turns auto-aim off, Sound lowers the effects, Back writes them to Options1.dat.
        // Help opens and closes. Main Menu asks, then writes the autosave and shows the menu.
        [Fact]
        public void PauseMenuResumesSetsAndSavesOptionsShowsHelpAndQuitsToTheMainMenu()
        {
            EnterTown();
            GameOptions options = f.Game.GData.Options;
            string autosave = Path.Combine(f.Storage, Global.ContainerName, Global.FilenameSave(0));
            try
            {
                f.Press(Keys.D5);
                f.Until(() => f.Active<PauseMenu>() && MediaPlayer.State == MediaState.Paused);
                f.Press(Keys.D1);
                f.Until(() => f.Active<World>() && f.Screen<PauseMenu>() == null && MediaPlayer.State == MediaState.Playing);

                f.Press(Keys.D5);
                f.Until(() => f.Active<PauseMenu>());
                f.Choose(f.Screen<PauseMenu>(), 1);
                f.Until(() => f.Active<OptionsMenu>());
                OptionsMenu menu = f.Screen<OptionsMenu>();
                f.Choose(menu, 0);
                f.Until(() => f.Active<Controls>());
                f.Press(Keys.H);
                f.Press(Keys.D1);
                f.Until(() => menu.IsActive);
                f.Choose(menu, 1);
                f.Until(() => f.Active<GameplayPauseOptions>());
                f.Press(Keys.D1);
                f.Press(Keys.D2);
                f.Until(() => menu.IsActive);
                f.Choose(menu, 2);
                f.Until(() => f.Active<SoundOptions>());
                // Left for one frame only: held, it repeats every 0.3 s.
                f.Do(() => f.Keys = new KeyboardState(Keys.F));
                f.Do(() => f.Keys = new KeyboardState());
                f.Press(Keys.D2);
                f.Until(() => menu.IsActive);
                f.Choose(menu, 3);
                f.Until(() => f.Active<PauseMenu>());
                GameOptions saved = new GameOptions();
                f.Do(() => { saved.SetDefaults(); saved.Load(); });
                Assert.Equal(1, saved.ControlMethod[0]);
                Assert.False(saved.AutoAim);
                Assert.Equal(0.95f, saved.SoundVolume, 3);

                f.Choose(f.Screen<PauseMenu>(), 2);
                f.Until(() => f.Active<HelpDlg>());
                f.Press(Keys.D1);
                f.Until(() => f.Active<PauseMenu>());

                File.Delete(autosave);
                f.Choose(f.Screen<PauseMenu>(), 3);
                f.Until(() => f.Active<MessageBox>());
                f.Press(Keys.D1);
                f.Until(() => f.Active<MainMenu>(), 120);
                Assert.True(File.Exists(autosave));
            }
            finally
            {
                f.Do(() =>
                {
                    options.ControlMethod[0] = 0;
                    options.AutoAim = true;
                    options.SoundVolume = 1;
                    options.Save();
                });
                if (!f.Active<MainMenu>())
                    f.ToMainMenu();
            }
        }
    }
}
