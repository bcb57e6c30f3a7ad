/*
 * Loading screen that builds the 3D world for the selected city. LoadData clears the shared object
 * pool and fills it in a fixed order: four player slots (each a gunman or null), outlaws from
 * index 4, the terrain, buildings, border signs, scenery objects and a pool of 20 supply boxes. It
 * records each group's count on the pool and then closes every screen. When this screen unloads,
 * it adds the World screen, unloads resource group 1 and forces a garbage collection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace XnaGame
{
    class LoadWorld : LoadingScreen
    {
        /// <summary>
        /// Shared pool taken from the game data in LoadData. The Add helpers append to it, so their
        /// call order decides each object's slot.
        /// </summary>
        XObjectPool Objects3D;
        /// <summary>
        /// Number of signs that SetSigns placed; LoadData copies it to the pool afterwards.
        /// </summary>
        int Signs;

        public LoadWorld()
        {
            DarkBackground = false;
        }

        public override void UnloadContent()
        {
            // Adds the World screen with the same controlling player while this screen is being
            // torn down.
            ScreenManager.AddScreen(new World(), ControllingPlayer);
            AppInstance.Res.Unload(1);

            GC.Collect();
        }

        void AddPlayer(int index, PlayerData data)
        {
            Resources res = AppInstance.Res;
            // The model and animation data are chosen by the player's gender index.
            GunmanHuman gunman = new GunmanHuman(index, res.PlayerModels[data.Gender], res.GenderAnimationData[data.Gender]);
            gunman.Initialize(data, res.Guns, res.Hats);
            gunman.CreateBonesScale(data.Height, data.Bulk);
            gunman.SetPositionYaw(data.Position, 0f);
            Objects3D.Add(gunman);
        }

        void AddOutlaw(int index, GunmanData data)
        {
            Resources res = AppInstance.Res;
            // Every outlaw shares the outlaw model set and animation set 0. Outlaws keep their
            // stored facing angle, while players are placed at yaw 0.
            GunmanAI gunman = new GunmanAI(index, res.OutlawModels,  res.GenderAnimationData[0]);
            gunman.Initialize(data, res.Guns, res.Hats);
            gunman.CreateBonesScale(data.Height, data.Bulk);
            gunman.SetPositionYaw(data.Position, data.Angle);
            Objects3D.Add(gunman);
        }

        void AddBuilding(BuildingData data)
        {
            Resources res = AppInstance.Res;

            Building building = new Building();
            building.SetBBTree(res.Building[Const.GetBuildingNum(data.Building)], data.Position, data.Angle);
            building.Initialize(res.HorseTT, data);

            Objects3D.Add(building);
        }

        void AddStuff(StuffData data)
        {
            StuffObject stuff = new StuffObject();
            // The model number is written with two digits, so 7 selects "mesh07".
            string meshName = "mesh" + data.ModelXX.ToString("00");
            stuff.SetBBTree(AppInstance.Res.Stuff[data.Stuff], meshName, data.Position, data.Angle );
            Objects3D.Add(stuff);
        }

        void AddSign(Point coord, float angle)
        {
            CitySign sign = new CitySign();
            // Grid X maps to world X and grid Y maps to world Z, at height 0.
            sign.SetBBTree(AppInstance.Res.Signs, new Vector3(coord.X, 0f, coord.Y), angle);
            Objects3D.Add(sign);
        }

        void InitializeTerrain(City city)
        {
            Terrain terrain = new Terrain();
            terrain.Initialize(AppInstance.Res.Terrain, city);
            Objects3D.Add(terrain);
        }

        void SetSigns(City city)
        {
            // Walks the four edges of the city's bounding rectangle and places a sign on each
            // border cell whose grid value is 0. Signs face 90 on the Y0 edge, -90 on Y1, 180 on
            // X0 and 0 on X1. Both loops visit the corner cells, so a corner with value 0 gets two
            // signs.
            Signs = 0;
            int lasti = city.X1;
            int firsti = city.X0;
            for (int pi = firsti; pi <= lasti; pi++)
            {
                if (city.Grid[pi, city.Y0] == 0)
                {
                    AddSign(GameHelper.CityGridTo3D(pi, city.Y0),  90f);
                    Signs++;
                }
                if (city.Grid[pi, city.Y1] == 0)
                {
                    AddSign(GameHelper.CityGridTo3D(pi, city.Y1), -90f);
                    Signs++;
                }
            }

            int lastj = city.Y1;
            int firstj = city.Y0;
            for (int pj = firstj; pj <= lastj; pj++)
            {
                if (city.Grid[city.X0, pj] == 0)
                {
                    AddSign(GameHelper.CityGridTo3D(city.X0, pj), 180f);
                    Signs++;
                }

                if (city.Grid[city.X1, pj] == 0)
                {
                    AddSign(GameHelper.CityGridTo3D(city.X1, pj),   0f);
                    Signs++;
                }
            }
        }

        public override void LoadData()
        {
            ScreenManager.ChangeBackground(AppInstance.Res.BkLoadWorld);
            InputManager input = ScreenManager.InputManager;
            Objects3D = AppInstance.GData.Objects3D;
            Objects3D.Clear();
            City city = AppInstance.GData.CityList[AppInstance.GData.CitySelected];
            int players = 0;
            bool[] playerLoad = new bool[4];
            // A player slot is loaded only if its data exists, is active, and the gamepad with the
            // same index is connected.
            for (int i = 0; i < 4; i++)
            {
                if (AppInstance.GData.Player[i] != null && AppInstance.GData.Player[i].Active && input.padState[i].IsConnected)
                {
                    playerLoad[i] = true;
                    players++;
                }
                else
                {
                    playerLoad[i] = false;
                }
            }
            // player position
            Vector3 start = city.PlayerStart + new Vector3(-(players - 1) * 50, 0, 500);
            // Players are lined up 100 apart along X, centred on the start. With 3 players, the
            // first stands 100 left of PlayerStart and the others at 0 and +100, all 500 along Z.
            for (int i = 0; i < 4; i++)
            {
                if (playerLoad[i])
                {
                    PlayerData player = AppInstance.GData.Player[i];
                    player.Position = start;
                    start.X += 100;
                    AddPlayer(i, player);
                }                
                else
                {
                    // The null keeps slots 0 to 3 reserved for players, so outlaws always begin at
                    // index 4.
                    Objects3D.Add(null);
                }
            }
            for (int p = 0; p < city.Outlaws; p++)
            {
                AddOutlaw(4 + p, city.ObjOutlaw[p]);
            }
            Objects3D.Outlaws = city.Outlaws;
            InitializeTerrain(city);
            for (int t = 0; t < city.Buildings; t++)
            {
                AddBuilding(city.ObjBuilding[t]);
            }
            Objects3D.Buildings = city.Buildings;

            SetSigns(city);
            Objects3D.Signs = Signs;

            for (int i = 0; i < city.Stuff; i++)
            {
                AddStuff(city.ObjStuff[i]);
            }
            Objects3D.Stuff = city.Stuff;

            // Creates 20 supply boxes after all the fixed world objects have been added.
            Objects3D.InitializePool<SupplyBox>(20);

            // Closes every screen on the stack, including this one.
            ScreenManager.CloseAllScreens();
        }
    }
}
