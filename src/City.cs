/*
 * Generates a city as a square grid of cells marked road, building lot or filled, turns the lots
 * into building records, scatters stuff around the built area and places outlaws, then saves or
 * restores the whole layout and rebuilds the outlaw records after play. Building from CityData
 * runs Terraforming, which lays roads with CreateStreet, then groups road-facing cells into runs
 * for CreateLineOfBuildings, CreateBuildings and SelectBuilding. It then recomputes the bounds in
 * SetXYMinMax, and only after that calls CreateStuff and CreateOutlaws, because both read the new
 * bounds. The bounds X0, X1, Y0, Y1, the Grid and the three record arrays with their counts are
 * the state every step shares. LoadData and SaveData handle the same fields in the same order and
 * must be changed together, while GetCodeOfStreet classifies a cell by its road neighbours for
 * rendering.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xna = Microsoft.Xna.Framework;
using XnaUtility;

/*******************************************************************************
City grid orientation of a cell's neighbours:
     0 = top of cell 
     1 = right of cell
     2 = bottom of cell
     3 = left of cell   

     -1 marks a cell that is still to be filled.
*******************************************************************************/

namespace XnaGame
{
    /// <summary>
    /// The city is a square grid of cells holding streets, buildings,
    /// stuff and outlaws.
    /// </summary>
    public class City
    {
        #region Field Region

        /// <summary>
        /// Capacities of the three record arrays; AddBuilding, AddGunman and AddStuff drop any
        /// record past these counts instead of growing the arrays.
        /// </summary>
        private const int MaxBuildings = 48;
        private const int MaxOutlaws = 16;
        private const int MaxStuff = 32;

        /// <summary>
        /// Cell bounds, both ends inclusive: during Terraforming first the square generated around
        /// the grid centre, then, from SetXYMinMax on, the cells holding buildings widened by two
        /// on each side.
        /// </summary>
        public int X0, X1, Y0, Y1;
        /// <summary>
        /// Indexed [x, y] and holding GridState values; the side index 0 to 3 used by the neighbour
        /// loops below is the row of Helper.XYoff and is compared against the Orientation values.
        /// </summary>
        public int[,] Grid;
        /// <summary>
        /// Only carried through LoadData and SaveData in this class.
        /// </summary>
        public bool Completed;
        /// <summary>
        /// Set by Terraforming on the road cell just past the last row of the bounds; new outlaws
        /// are turned to face it and UpdateGunmanData measures distances from it.
        /// </summary>
        public Vector3 PlayerStart;
        /// <summary>
        /// Only slots below Outlaws are in use; the same holds for ObjBuilding with Buildings and
        /// ObjStuff with Stuff.
        /// </summary>
        public GunmanData[] ObjOutlaw = new GunmanData[MaxOutlaws];
        public int Buildings;
        public int Outlaws;
        public int Stuff;
        public BuildingData[] ObjBuilding = new BuildingData[MaxBuildings];
        public StuffData[] ObjStuff = new StuffData[MaxStuff];

        /// <summary>
        /// Four entries, loaded and saved in index order after the title information.
        /// </summary>
        public PlayerStats[] Stats = new PlayerStats[4];

        // City information for title menu selection
        public string Name;         // Name of the city
        public Vector2 Position;    // Position on state map
        /// <summary>
        /// Also sets the side of the generated square (4 + Stars) and picks the outlaw counts.
        /// </summary>
        public int Stars;           // 0 to 4 stars
        #endregion

        #region Constructor Region

        /// <summary>
        /// Leaves every cell 0 and generates nothing; LoadData fills Grid without allocating it, so
        /// this is the constructor for a city about to be loaded.
        /// </summary>
        public City()
        {
            int size = Const.WHGrid;
            Grid = new int[size, size];
        }

        /// <summary>
        /// Stars is copied before Terraforming because the size of the generated square and the
        /// outlaw counts depend on it.
        /// </summary>
        public City(CityData data)
        {
            Name = data.Name;
            Position = data.Position;
            Stars = data.Stars;

            int size = Const.WHGrid;
            Grid = new int[size, size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Every cell starts as TO_BE_FILLED; roads then overwrite cells, and the
                    // building scan only takes cells still in this state.
                    Grid[x, y] = GridState.TO_BE_FILLED;
                }
            }
            Terraforming();
        }

        #endregion
        #region Data IO
        /// <summary>
        /// Reads fields in exactly the order SaveData writes them: bounds, grid, flag, start, the
        /// three record lists, title information, then the four stats entries. Each list length is
        /// taken from the stream as it stands.
        /// </summary>
        public void LoadData(XBinaryReader reader)
        {            
            // Boundary of city that is occupied by buildings.
            X0 = reader.ReadInt32();
            X1 = reader.ReadInt32();
            Y0 = reader.ReadInt32();
            Y1 = reader.ReadInt32();
            // 2D city grid.
            int size = Const.WHGrid;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Row by row with y outer, the same order SaveData writes.
                    Grid[x, y] = reader.ReadInt32();
                }
            }

            Completed = reader.ReadBoolean();
            // The player's starting position
            PlayerStart = reader.ReadVector3();
            // Load the outlaw array
            Outlaws = reader.ReadInt32();
            for (int i = 0; i < Outlaws; i++)
            {
                // The leading integer of each record is read and dropped; position and angle
                // follow and go to the constructor before the record reads the rest of itself.
                reader.ReadInt32();
                Vector3 pos = reader.ReadVector3();
                float angle = reader.ReadSingle();
                GunmanData gm = new GunmanData(pos, angle);
                gm.LoadData(reader);
                ObjOutlaw[i] = gm;
            }
            // Load the building array
            Buildings = reader.ReadInt32();
            for (int i = 0; i < Buildings; i++)
            {
                reader.ReadInt32();
                Vector3 pos = reader.ReadVector3();
                float angle = reader.ReadSingle();
                BuildingData building = new BuildingData(pos, angle);
                building.LoadData(reader);
                ObjBuilding[i] = building;
            }
            // Load the stuff array
            Stuff = reader.ReadInt32();
            for (int i = 0; i < Stuff; i++)
            {
                reader.ReadInt32();
                Vector3 pos = reader.ReadVector3();
                float angle = reader.ReadSingle();
                StuffData stuff = new StuffData(pos, angle);
                stuff.LoadData(reader);
                ObjStuff[i] = stuff;
            }

            // City information for title menu selection
            Name = reader.ReadString();
            Position = reader.ReadVector2();
            Stars = reader.ReadInt32();

            for (int i = 0; i < 4; i++)
            {
                Stats[i].Load(reader);
            }
        }

        /// <summary>
        /// Writes the layout in the order LoadData reads it. Each record writes itself, so its
        /// SaveData must produce the integer, position and angle that LoadData reads before handing
        /// the stream to the record.
        /// </summary>
        public void SaveData(XBinaryWriter writer)
        {
            // Boundary of city that is occupied.
            writer.Write(X0);
            writer.Write(X1);
            writer.Write(Y0);
            writer.Write(Y1);
            // 2D city grid.
            int size = Const.WHGrid;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    writer.Write(Grid[x, y]);
                }
            }

            writer.Write(Completed);
            // The player's starting position
            writer.Write(PlayerStart);
            // save the outlaw array
            writer.Write(Outlaws);
            // Only the used slots are written, each list preceded by its count.
            for (int i = 0; i < Outlaws; i++)
            {
                ObjOutlaw[i].SaveData(writer);
            }
            // save the buildings array
            writer.Write(Buildings);
            for (int i = 0; i < Buildings; i++)
            {
                ObjBuilding[i].SaveData(writer);
            }
            // save the stuff array
            writer.Write(Stuff);
            for (int i = 0; i < Stuff; i++)
            {
                ObjStuff[i].SaveData(writer);
            }

            // City information for title menu selection
            writer.Write(Name);
            writer.Write(Position);
            writer.Write(Stars);

            for (int i = 0; i < 4; i++)
            {
                Stats[i].Save(writer);
            }
        }

        /// <summary>
        /// update the outlaws' position and remove the dead
        /// </summary>
        public void UpdateGunmanData(XObjectPool objects3D)
        {
            // Distances in world units: AW is how far to the side of the start a gunman may stand,
            // AZ how close to the start's Z it may come before it is moved, AX the default
            // distance toward the city (smaller Z) at which a moved gunman is placed.
            const float AW = 1000f;
            const int AX = 1000;
            const float AZ = 400f;

            // The list is rebuilt from scratch, so dead gunmen, which are never re-added, drop
            // out; IsEmptySpace then only sees gunmen already re-added in this pass.
            for (int i = 0; i < Outlaws; i++)
            {
                ObjOutlaw[i] = null;
            }
            Outlaws = 0;

            // Items from index 4 up to MobileCount are taken to be gunmen and cast to GunmanAI.
            for (int i = 4; i < objects3D.MobileCount; i++)
            {
                GunmanAI gunman = (GunmanAI)objects3D.Item[i];
                if (gunman.Health > 0)
                {
                    GunmanData gm = gunman.gunmanData;
                    Vector3 pos = gunman.Position;
                    // Only gunmen within 400 of the start's Z, or past it, are moved; the rest
                    // keep their current position if it passes CheckValidPosition.
                    if (pos.Z > PlayerStart.Z - AZ)
                    {
                        // More than 1000 to the side: keep X but pull back to 300 before the start
                        // on Z, then step along X to a free spot.
                        if (pos.X > PlayerStart.X + AW || pos.X < PlayerStart.X - AW)
                        {
                            pos.Z = PlayerStart.Z - 300;
                            pos = GetEmptySpaceNear(pos);
                        }
                        else
                        {
                            // Next(4) gives 0 to 3: 3 (one in four) relocates anywhere in the
                            // city; 1 or 2 place the gunman around 2000 before the start when the
                            // cell two rows before the start cell is road; 0, or a non-road cell,
                            // places it around 1000 before the start.
                            int random = Helper.Random.Next(4);
                            if (random == 3)
                            {
                                ReLocate(gm);
                                // ReLocate appends the record itself, so the shared append below
                                // must be skipped.
                                continue;
                            }
                            else
                            {
                                Point pt = GameHelper.Coord3DToCityGrid(ref PlayerStart);
                                // pt is the start's own cell; the test looks two rows before it in
                                // the same column.
                                if (random > 0 && Grid[pt.X, pt.Y - 2] == GridState.EMPTY_ROAD)
                                {                                    
                                    // The Point carries world X and Z, Z in its Y field.
                                    pos = GetEmptySpace(new Point((int)PlayerStart.X, (int)PlayerStart.Z - 2000));
                                }
                                else
                                {
                                    pos = GetEmptySpace(new Point((int)PlayerStart.X, (int)PlayerStart.Z - AX));
                                }
                            }
                        }
                    }
                    // The new or unchanged position must still be at ground height, inside the
                    // bounds and outside every building; otherwise the gunman is placed afresh by
                    // ReLocate.
                    if (CheckValidPosition(pos, objects3D))
                    {
                        gm.Position = pos;
                        // Stored in degrees from the live yaw, matching the degrees AddGunman and
                        // ReLocate store.
                        gm.Angle = MathHelper.ToDegrees(gunman.Yaw);
                        ObjOutlaw[Outlaws++] = gm;
                    }
                    else
                    {
                        ReLocate(gm);
                    }
                }
            }
        }
        #endregion

        #region Supporting Private Functions
        /// <summary>
        /// Accepts a position only if its height is between 79 and 82 (outlaws are placed at 80),
        /// it lies within the world rectangle spanned by the corner cells X0,Y0 and X1,Y1, and it
        /// is not inside any building's bounding box.
        /// </summary>
        private bool CheckValidPosition(Vector3 pos, XObjectPool objects3D)
        {
            if (pos.Y > 82f || pos.Y < 79f)
            {
                return false;
            }
            // CityGridTo3D returns a Point whose Y is the world Z.
            Point topLeft = GameHelper.CityGridTo3D(X0, Y0);
            if (pos.X < topLeft.X || pos.Z < topLeft.Y)
            {
                return false;
            }
            Point bottomRight = GameHelper.CityGridTo3D(X1, Y1);
            if (pos.X > bottomRight.X || pos.Z > bottomRight.Y)
            {
                return false;
            }
            // Building items start one past MobileCount and there are objects3D.Buildings of them;
            // with MobileCount 10 and 20 buildings, items 11 to 30 are checked.
            int size = objects3D.MobileCount + 1;
            int limit = size + objects3D.Buildings;
            for (int j = size; j < limit; j++)
            {
                BoundingBoxTree boxTree = objects3D.Item[j].BoxTree;
                if (boxTree.BoundingVolume.Contains(pos) == ContainmentType.Contains)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Picks random interior cells, X0+1 to X1-1 and Y0+1 to Y1-2 since Next excludes its upper
        /// bound, until one is not a building lot. It then finds a spot within 350 of that cell's
        /// centre clear of other outlaws, turns the gunman to face the start within 30 degrees and
        /// appends it to ObjOutlaw.
        /// </summary>
        private void ReLocate(GunmanData gunmanData)
        {
            int x, y;
            do
            {
                x = Helper.Random.Next(X0 + 1, X1);
                y = Helper.Random.Next(Y0 + 1, Y1 - 1);
            } while (Grid[x, y] == GridState.BUILDING_LOCATION);
            Point pt3D = GameHelper.CityGridTo3D(x, y);
            Vector3 newLocation = GetEmptySpace(pt3D);
            float angle = AngleToTarget(ref newLocation, ref PlayerStart, 30);
            gunmanData.Position = newLocation;
            gunmanData.Angle = MathHelper.ToDegrees(angle);
            ObjOutlaw[Outlaws++] = gunmanData;
        }
        
        /// <summary>
        /// Starts from a random offset of -100 to 99 on X and Z, then walks in 80-unit steps in one
        /// random direction along X until no outlaw is within 50. The result is set to height 80.
        /// </summary>
        private Vector3 GetEmptySpaceNear(Vector3 position)
        {
            Vector2 emptyLoc = new Vector2(
                position.X + Helper.Random.Next(200) - 100, 
                position.Z + Helper.Random.Next(200) - 100);
            float step = 80;
            if (Helper.Random.Next(2) == 0)
            {
                step = -80;
            }
            // No attempt limit: the walk ends only when a free spot is found.
            while (!IsEmptySpace(emptyLoc, 50))
            {
                emptyLoc.X += step;
            }
            return new Vector3(emptyLoc.X, 80f, emptyLoc.Y);
        }

        /// <summary>
        /// Draws up to ten times from Helper.RandomBag and returns the first building whose width
        /// fits the remaining budget; type 0 uses column 0 of Const.BuildingWidth, any higher type
        /// column 1. Numbers below 11 are taken out of the bag so they are not picked again until
        /// the bag is reset; after ten misses 11 is returned, and 11 is never removed.
        /// </summary>
        private int SelectBuilding(int type, int width)
        {
            int count = 10;
            if (type > 0)
            {
                type = 1;
            }

            while (count-- > 0)
            {
                int index = Helper.Random.Next(Helper.RandomBag.Count);
                int buildNum = Helper.RandomBag[index];
                if (Const.BuildingWidth[buildNum, type] <= width)
                {
                    if (buildNum < 11)
                    {
                        Helper.RandomBag.RemoveAt(index);
                    }
                    return buildNum;
                }
            }
            return 11;
        }

        /// <summary>
        /// Fills a run of lots along one road with building codes and then places them. A code is
        /// type * 100 + building number, where type 0 stands alone and a group of 2 to 4 always has
        /// a type 1 and a type 3 piece at its ends with type 2 pieces between; 1000 + n is a gap of
        /// n units.
        /// </summary>
        private void CreateBuildings(int x, int y, int lots, int orientation)
        {
            bool isOrientX = false;
            // The run's length in world units, the budget every pick is charged against.
            int width = lots * Const.WHFrame;
            int width2;
            List<int> buildings = new List<int>();

            if (orientation == (int)Orientation.Up || orientation == (int)Orientation.Bottom)
            {
                isOrientX = true;
            }

            // Keeps adding groups while more than 600 remains; each pass allows up to width / 600
            // buildings, capped at 4, so 1300 allows 1 or 2.
            while (width > 600)
            {
                // Select number of buildings
                int max = width / 600;
                if (max > 4)
                {
                    max = 4;
                }
                // Next(max) + 1 makes the group size uniform from 1 to max.
                max = Helper.Random.Next(max) + 1;
                switch (max)
                {
                    case 1:
                        width2 = SelectBuilding(0, width);
                        width -= Const.BuildingWidth[width2, 0];
                        buildings.Add(width2);
                        break;
                    case 2:
                        // For orientations 0 and 1 the group starts with the type 3 piece; for 2
                        // and 3 the order is reversed and it starts with the type 1 piece.
                        if (orientation < 2)
                        {
                            width2 = SelectBuilding(3, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(300 + width2);
                            width2 = SelectBuilding(1, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(100 + width2);
                        }
                        else
                        {
                            width2 = SelectBuilding(1, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(100 + width2);
                            width2 = SelectBuilding(3, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(300 + width2);
                        }
                        break;
                    case 3:
                        if (orientation < 2)
                        {
                            width2 = SelectBuilding(3, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(300 + width2);
                            width2 = SelectBuilding(2, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(200 + width2);
                            width2 = SelectBuilding(1, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(100 + width2);
                        }
                        else
                        {
                            width2 = SelectBuilding(1, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(100 + width2);
                            width2 = SelectBuilding(2, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(200 + width2);
                            width2 = SelectBuilding(3, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(300 + width2);
                        }
                        break;
                    case 4:
                        if (orientation < 2)
                        {
                            width2 = SelectBuilding(3, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(300 + width2);
                            width2 = SelectBuilding(2, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(200 + width2);
                            width2 = SelectBuilding(2, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(200 + width2);
                            width2 = SelectBuilding(1, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(100 + width2);
                        }
                        else
                        {
                            width2 = SelectBuilding(1, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(100 + width2);
                            width2 = SelectBuilding(2, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(200 + width2);
                            width2 = SelectBuilding(2, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(200 + width2);
                            width2 = SelectBuilding(3, width);
                            width -= Const.BuildingWidth[width2, 1];
                            buildings.Add(300 + width2);
                        }
                        break;
                    default:
                        break;
                }
                // A gap follows when more than 600 is left: between 601 and 999 it takes half of
                // the excess over 600, so 800 gives a gap of 100 and leaves 700 for the next pass;
                // from 1000 up it is 100, 200, 300 or 400.
                if (width > 600)
                {
                    if (width < 1000)
                    {
                        width2 = (width - 600) / 2;
                    }
                    else
                    {
                        width2 = (Helper.Random.Next(4) + 1) * 100;
                    }
                    width -= width2;
                    buildings.Add(1000 + width2);
                }
            }

            // Placement runs along X for Up and Bottom orientations and along Z otherwise, the
            // other coordinate fixed at the first cell's centre.
            Point pt = GameHelper.CityGridTo3D(x, y);
            int start;
            if (isOrientX)
            {
                // Begins 500 before the first cell's centre and adds half of the width left
                // unspent after all picks.
                start = pt.X - 500 + width / 2;
            }
            else
            {
                start = pt.Y - 500 + width / 2;
            }

            // The angle depends only on the road side, so all buildings in one run share it.
            float newOrientation = Const.OrientationAngle[orientation];
            for (int i = 0; i < buildings.Count; i++)
            {
                int building = buildings[i];
                // Gap codes only advance the cursor.
                if (building > 1000)
                {
                    start += (building - 1000);
                    continue;
                }
                int type = building / 100;
                int buildingNum = building - type * 100;
                // Type 0 stands alone and takes column 0, as SelectBuilding budgeted it.
                width2 = Const.BuildingWidth[buildingNum, type > 0 ? 1 : 0];
                // Each building is placed at its centre: advance half its width, place it, then
                // advance the other half.
                start += width2/2;
                if (isOrientX)
                {
                    AddBuilding(building, new Vector3(start, 0, pt.Y), newOrientation);
                }
                else
                {
                    AddBuilding(building, new Vector3(pt.X, 0, start), newOrientation);                    
                }
                start += width2/2;
            }
        }

        /// <summary>
        /// Marks the starting cell and extends a run toward larger x (road on side 0 or 2) or
        /// larger y (road on side 1 or 3) across cells that are still unfilled, touch a road and
        /// share the same first road side, stopping at X1 or Y1. Run cells become
        /// BUILDING_LOCATION, so the Terraforming scan skips them, and the run length in cells goes
        /// to CreateBuildings.
        /// </summary>
        private void CreateLineOfBuildings(ref int[,] grid, int x, int y)
        {
            // test all 4 side and return the first that is road
            int orientation = GetBuildingOrientation(ref grid, x, y);
            int lots = 1;
            grid[x, y] = GridState.BUILDING_LOCATION;    // mark grid as visited

            if (orientation == 0 || orientation == 2)
            {
                for (int i = x + 1; i <= X1; i++)
                {                    
                    if (grid[i,y] != GridState.TO_BE_FILLED || 
                        GetNumberOfStreets(i, y) == 0 || 
                        GetBuildingOrientation(ref grid, i, y) != orientation)
                    {
                        break;
                    }
                    grid[i, y] = GridState.BUILDING_LOCATION;
                    lots++;
                }
            }
            else
            {
                for (int j = y + 1; j <= Y1; j++)
                {
                    if (grid[x, j] != GridState.TO_BE_FILLED || 
                        GetNumberOfStreets(x, j) == 0 || 
                        GetBuildingOrientation(ref grid, x, j) != orientation)
                    {
                        break;
                    }
                    grid[x, j] = GridState.BUILDING_LOCATION;
                    lots++;
                }
            }
            CreateBuildings(x, y, lots, orientation);
        }

        /// <summary>
        /// Paints a straight road from the start cell in one direction; a start of -1 is replaced
        /// by a random interior cell. With end set the road runs to the grid edge; otherwise it
        /// stops inside the bounds, at Y0+1 or X0+1 for Up and Left and one cell short of Y1 or X1
        /// for Bottom and Right.
        /// </summary>
        private void CreateStreet(ref int[,] grid, int startX, int startY,
            Orientation orientation, bool end)
        {
            int size = Const.WHGrid;

            if (startX == -1)
            {
                startX = Helper.Random.Next(X0 + 1, X1);
            }
            if (startY == -1)
            {
                startY = Helper.Random.Next(Y0 + 1, Y1);
            }
            switch (orientation)
            {
                case Orientation.Up:
                    int stop0;
                    if (end)
                    {
                        stop0 = 0;
                    }
                    else
                    {
                        stop0 = Y0 + 1;
                    }
                    // For example, Up from startY 7 with end set paints rows 0 to 7 of column
                    // startX.
                    for (int j = stop0; j <= startY; j++)
                    {
                        grid[startX, j] = GridState.EMPTY_ROAD;
                    }
                    break;
                case Orientation.Right:
                    int stop1;
                    if (end)
                    {
                        stop1 = size;
                    }
                    else
                    {
                        stop1 = X1;
                    }
                    for (int i = startX; i < stop1; i++)
                    {
                        grid[i, startY] = GridState.EMPTY_ROAD;
                    }
                    break;
                case Orientation.Bottom:
                    int stop2;
                    if (end)
                    {
                        stop2 = size;
                    }
                    else
                    {
                        stop2 = Y1;
                    }
                    for (int j = startY; j < stop2; j++)
                    {
                        grid[startX, j] = GridState.EMPTY_ROAD;
                    }
                    break;
                case Orientation.Left:
                    int stop3;
                    if (end)
                    {
                        stop3 = 0;
                    }
                    else
                    {
                        stop3 = X0 + 1;
                    }
                    for (int i = stop3; i <= startX; i++)
                    {
                        grid[i, startY] = GridState.EMPTY_ROAD;
                    }
                    break;
            }
        }

        /// <summary>
        /// Places num stuff records of one type on free cells in a band outside the bounds, where
        /// offset is the band's distance from the bounds and width its thickness. Side 0 lies
        /// before Y0, side 1 after X1, side 2 after Y1 and side 3 before X0.
        /// </summary>
        private void CreateStuff(int type, int offset, int width, int num)
        {
            int count = 0;
            int x, y;

            while (count < num)
            {
                x = 0;
                y = 0;
                int side = Helper.Random.Next(4);
                switch (side)
                {
                    // With offset 1 and width 1, x runs from X0-2 to X1+2 and y is only Y0-2, a
                    // one-cell strip two rows out.
                    case 0:
                        x = Helper.Random.Next(X0 - offset - width, X1 + offset + width + 1);
                        y = Helper.Random.Next(Y0 - offset - width, Y0 - offset);
                        break;
                    case 1:
                        x = Helper.Random.Next(X1 + offset + 1, X1 + offset + width + 1);
                        y = Helper.Random.Next(Y0 - offset - width, Y1 + offset + width + 1);
                        break;
                    case 2:
                        x = Helper.Random.Next(X0 - offset - width, X1 + offset + width + 1);
                        y = Helper.Random.Next(Y1 + offset + 1, Y1 + offset + width + 1);
                        break;
                    case 3:
                        x = Helper.Random.Next(X0 - offset - width, X0 - offset);
                        y = Helper.Random.Next(Y0 - offset - width, Y1 + offset + width + 1);
                        break;
                }
                // Used cells are redrawn, and each chosen cell becomes FILLED so two items never
                // share a cell. The loop has no limit, so the band must hold at least num free
                // cells.
                if (Grid[x, y] != GridState.TO_BE_FILLED)
                {
                    continue;
                }
                Grid[x, y] = GridState.FILLED;
                Point pt = GameHelper.CityGridTo3D(x, y);
                // Jitter of -400 to 399 on X and Z, and a whole-degree angle from 0 to 359.
                pt.X += Helper.Random.Next(800) - 400;
                pt.Y += Helper.Random.Next(800) - 400;
                AddStuff(type, new Vector3(pt.X, 0, pt.Y), Helper.Random.Next(360));
                count++;
            }
        }

        /// <summary>
        /// Adds a random whole number of degrees from -randomAngle to randomAngle to the yaw toward
        /// the target, then wraps to -pi..pi radians; randomAngle 30 allows 61 headings.
        /// </summary>
        private float AngleToTarget(ref Vector3 position, ref Vector3 target, int randomAngle)
        {
            float targetAngle = XMath.VectorYaw(target - position);
            targetAngle += MathHelper.ToRadians(Helper.Random.Next(-randomAngle, randomAngle + 1));
            return MathHelper.WrapAngle(targetAngle);
        }

        /// <summary>
        /// Compares squared distances, so no square root is needed; only outlaws in the first
        /// Outlaws slots count, and stuff and buildings are not considered.
        /// </summary>
        private bool IsEmptySpace(Vector2 pos, float radius)
        {
            radius *= radius;
            for (int i = 0; i < Outlaws; i++)
            {
                GunmanData gunman = ObjOutlaw[i];
                Vector2 target = new Vector2(gunman.Position.X, gunman.Position.Z);
                if (Vector2.DistanceSquared(pos, target) < radius)
                {
                    return false;
                }
            }                    
            return true;
        }

        /// <summary>
        /// Draws offsets of -350 to 349 around coord (its Y is the world Z) until no outlaw is
        /// within 50, with no attempt limit, and returns the point at height 80.
        /// </summary>
        private Vector3 GetEmptySpace(Point coord)
        {
            Vector2 pos;
            do
            {
                int x = Helper.Random.Next(700) - 350;
                int z = Helper.Random.Next(700) - 350;
                pos = new Vector2(coord.X + x, coord.Y + z);
            } while (!IsEmptySpace(pos, 50));
            return new Vector3(pos.X, 80f, pos.Y);
        }

        /// <summary>
        /// Same cell choice and facing as ReLocate, but it builds a new record through AddGunman,
        /// which enforces MaxOutlaws.
        /// </summary>
        private void CreateOutlaw(int type)
        {
            int x, y;
            do
            {
                x = Helper.Random.Next(X0 + 1, X1);
                y = Helper.Random.Next(Y0 + 1, Y1 - 1);
            } while (Grid[x, y] == GridState.BUILDING_LOCATION);
            Point pt3D = GameHelper.CityGridTo3D(x, y);
            Vector3 position = GetEmptySpace(pt3D);
            float angle = AngleToTarget(ref position, ref PlayerStart, 30);
            AddGunman(type, position, MathHelper.ToDegrees(angle));
        }
        #endregion

        #region Terraformer

        /// <summary>
        /// Order matters: roads first, then buildings on road-facing cells, then SetXYMinMax
        /// replaces the square bounds with the built area, and only then stuff and outlaws, which
        /// use those bounds.
        /// </summary>
        private void Terraforming()
        {
            int size = Const.WHGrid;
            // count is 0 for 0 or 1 star, 1 for 2 or 3, and 2 for 4; only whether it is above 0 is
            // used.
            int count = Stars / 2;
            // Resets the bag SelectBuilding draws from before any building is chosen.
            Helper.ResetRandomBag(15);

            // Choose a starting point
            int gridSide = 4 + Stars;
            // A square of 4 + Stars cells centred in the grid; with 2 stars and a grid side of 20,
            // X0 = Y0 = 7 and X1 = Y1 = 12.
            X0 = (size - gridSide) / 2;
            X1 = X0 + gridSide - 1;
            Y0 = X0;
            Y1 = X1;
            // Start 0 is one full-height road in column midX. Starts 1 and 2 run that column from
            // midY to the last row and branch right or left to the grid edge at midY. In every
            // case column midX is road from midY onward, which the player start relies on.
            int startPoint = Helper.Random.Next(3);
            int midX = Helper.Random.Next(X0 + 1, X1);
            int midY = Helper.Random.Next(Y0 + 1, Y1);
            switch (startPoint)
            {
                case 0:
                    for (int i = 0; i < size; i++)
                    {
                        Grid[midX, i] = GridState.EMPTY_ROAD;
                    }                    
                    break;
                case 1:
                    for (int j = midY; j < size; j++)
                    {
                        Grid[midX, j] = GridState.EMPTY_ROAD;
                    }
                    CreateStreet(ref Grid, midX, midY, Orientation.Right, true);
                    break;
                case 2:
                    for (int j = midY; j < size; j++)
                    {
                        Grid[midX, j] = GridState.EMPTY_ROAD;
                    }
                    CreateStreet(ref Grid, midX, midY, Orientation.Left, true);
                    break;
            }
            // find to see if star is horizontal or vertical expansion
            if (count > 0)
            {
                // Extra streets are added only from 2 stars up.
                switch (startPoint)
                {
                    case 0:
                        if (Helper.Random.Next(2) > 0)
                        {
                            CreateStreet(ref Grid, midX, -1, Orientation.Right, true);
                        }
                        if (Helper.Random.Next(2) > 0)
                        {
                            CreateStreet(ref Grid, midX, -1, Orientation.Left, true);
                        }
                        break;
                    case 1:
                        if (Helper.Random.Next(2) > 0)
                        {
                            // A branch needs more than three cells of room between midY and Y1, or
                            // between midX and X1, before it is drawn.
                            if (Helper.Random.Next(2) > 0 && midY + 3 < Y1)
                            {
                                CreateStreet(ref Grid, midX, 
                                    Helper.Random.Next(midY + 3, Y1), 
                                    Orientation.Right, false);
                            }
                            else if (midX + 3 < X1)
                            {
                                CreateStreet(ref Grid, 
                                    Helper.Random.Next(midX + 3, X1), midY, 
                                    Orientation.Bottom, false);
                            }
                        }
                        // left side always connected to begin of grid
                        if (Helper.Random.Next(2) > 0)
                        {
                            CreateStreet(ref Grid, midX, 
                                Helper.Random.Next(midY, Y1), 
                                Orientation.Left, true);
                        }
                        if (Helper.Random.Next(2) > 0)
                        {
                            CreateStreet(ref Grid, Helper.Random.Next(midX, X1), midY, 
                                Orientation.Up, true);
                        }
                        break;
                    case 2:
                        // Left side expansion
                        if (Helper.Random.Next(2) > 0)
                        {
                            // Mirrors case 1 to the left; Next(X0 + 1, midX - 2) lands at least
                            // three columns left of midX, and the midX > X0 + 3 test keeps that
                            // range non-empty.
                            if (Helper.Random.Next(2) > 0 && midY + 3 < Y1)
                            {
                                CreateStreet(ref Grid, midX, 
                                    Helper.Random.Next(midY + 3, Y1), 
                                    Orientation.Left, false);
                            }
                            else if (midX > X0 + 3)
                            {
                                CreateStreet(ref Grid, Helper.Random.Next(X0 + 1, midX - 2), midY, 
                                    Orientation.Bottom, false);
                            }
                        }
                        // Right side connect to the beginning of grid
                        if (Helper.Random.Next(2) > 0)
                        {
                            CreateStreet(ref Grid, midX, 
                                Helper.Random.Next(midY, Y1), 
                                Orientation.Right, true);
                        }
                        if (Helper.Random.Next(2) > 0)
                        {
                            CreateStreet(ref Grid, Helper.Random.Next(X0 + 1, midX + 1), midY, 
                                Orientation.Up, true);
                        }
                        break;
                    default:
                        break;
                }
            }

            // Fill gaps with buildings
            Point pend = GameHelper.CityGridTo3D(midX, Y1 + 1);
            // The player starts on the road cell one past the last row of the square in column
            // midX, at height 80.
            PlayerStart = new Vector3(pend.X, 80f, pend.Y);
            // Row by row scan: cells already claimed by a road or an earlier run are skipped, as
            // are cells with no road beside them.
            for (int j = Y0; j <= Y1; j++)
            {
                for (int i = X0; i <= X1; i++)
                {
                    if (Grid[i, j] != GridState.TO_BE_FILLED)
                    {
                        continue;
                    }
                    int numRoadsAround = GetNumberOfStreets(i, j);
                    if (numRoadsAround < 1)
                    {
                        continue;
                    }
                    CreateLineOfBuildings(ref Grid, i, j);
                }
            }

            SetXYMinMax();
            // Type 2 goes on the ring two cells outside the bounds, type 1 on the two rings just
            // outside, and type 0 on the ring just outside plus the bounds' own edge cells. The 7
            // + 12 + 12 = 31 records fit under MaxStuff of 32.
            CreateStuff(2, 1, 1, 7);
            CreateStuff(1, 0, 2, 12);
            CreateStuff(0, -1, 2, 12);
            CreateOutlaws();
        }

        /// <summary>
        /// Counts per kind come from difficulty and Stars, and Next's upper bound is exclusive, so
        /// Next(4, 7) gives 4 to 6. The largest total, hard with 4 stars, is 10 + 4 + 2 = 16,
        /// exactly MaxOutlaws. Difficulty values other than 0 and 1 use the hard table, and a Stars
        /// value outside 0 to 4 creates none.
        /// </summary>
        private void CreateOutlaws()
        {
            int outlaws0 = 0;
            int outlaws1 = 0;
            int outlaws2 = 0;

            int difficulty = GameApp.Instance.GData.Difficulty;
            #region Easy
            if (difficulty == 0)
            {
                switch (Stars)
                {
                    case 0:
                        outlaws0 = Helper.Random.Next(4, 7);
                        outlaws1 = 0;
                        outlaws2 = 0;
                        break;
                    case 1:
                        outlaws0 = Helper.Random.Next(7, 9);
                        outlaws1 = 0;
                        outlaws2 = 0;
                        break;
                    case 2:
                        outlaws0 = Helper.Random.Next(8, 10);
                        outlaws1 = 1;
                        outlaws2 = 0;
                        break;
                    case 3:
                        outlaws0 = Helper.Random.Next(9, 11);
                        outlaws1 = 1;
                        outlaws2 = 1;
                        break;
                    case 4:
                        outlaws0 = 10;
                        outlaws1 = 2;
                        outlaws2 = 1;
                        break;
                    default:
                        break;
                }
            }
            #endregion
            #region Medium
            else if (difficulty == 1)
            {
                switch (Stars)
                {
                    case 0:
                        outlaws0 = Helper.Random.Next(4, 8);
                        outlaws1 = 0;
                        outlaws2 = 0;
                        break;
                    case 1:
                        outlaws0 = Helper.Random.Next(7, 9);
                        outlaws1 = 1;
                        outlaws2 = 0;
                        break;
                    case 2:
                        outlaws0 = Helper.Random.Next(10, 12);
                        outlaws1 = 1;
                        outlaws2 = 0;
                        break;
                    case 3:
                        outlaws0 = Helper.Random.Next(10, 12);
                        outlaws1 = 1;
                        outlaws2 = 1;
                        break;
                    case 4:
                        outlaws0 = 10;
                        outlaws1 = 3;
                        outlaws2 = 1;
                        break;
                    default:
                        break;
                }
            }
            #endregion
            #region Hard
            else
            {
                switch (Stars)
                {
                    case 0:
                        outlaws0 = Helper.Random.Next(5, 9);
                        outlaws1 = 0;
                        outlaws2 = 0;
                        break;
                    case 1:
                        outlaws0 = Helper.Random.Next(8, 10);
                        outlaws1 = 1;
                        outlaws2 = 0;
                        break;
                    case 2:
                        outlaws0 = Helper.Random.Next(10, 12);
                        outlaws1 = 2;
                        outlaws2 = 0;
                        break;
                    case 3:
                        outlaws0 = Helper.Random.Next(11, 13);
                        outlaws1 = 2;
                        outlaws2 = 1;
                        break;
                    case 4:
                        outlaws0 = 10;
                        outlaws1 = 4;
                        outlaws2 = 2;
                        break;
                }
            }
            #endregion

            // Kinds are created 0, 1, 2 in turn; since AddGunman drops gunmen past the cap, the
            // last created would be the ones lost.
            for (int i = 0; i < outlaws0; i++)
            {
                CreateOutlaw(0);
            }

            for (int i = 0; i < outlaws1; i++)
            {
                CreateOutlaw(1);
            }

            for (int i = 0; i < outlaws2; i++)
            {
                CreateOutlaw(2);
            }
        }

        /// <summary>
        /// Starts with inverted bounds so the first building cell sets all four, then widens by two
        /// cells each way; building cells in columns 5 to 9 give X0 = 3 and X1 = 11. With no
        /// building cell the result stays inverted, X0 = size - 3 and X1 = 2.
        /// </summary>
        private void SetXYMinMax()
        {
            int size = Const.WHGrid;
            X0 = size - 1;
            X1 = 0;
            Y0 = size - 1;
            Y1 = 0;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    if (Grid[x, y] == GridState.BUILDING_LOCATION)
                    {
                        if (x < X0)
                        {
                            X0 = x;
                        }
                        if (x > X1)
                        {
                            X1 = x;
                        }
                        if (y < Y0)
                        {
                            Y0 = y;
                        }
                        if (y > Y1)
                        {
                            Y1 = y;
                        }
                    }
                }
            }

            const int margin = 2;
            X0 -= margin;
            X1 += margin;
            Y0 -= margin;
            Y1 += margin;
        }

        /// <summary>
        /// Counts the four neighbours that are road, ignoring those off the grid, so a cell on the
        /// grid edge can have at most three.
        /// </summary>
        private int GetNumberOfStreets(int x, int y)
        {
            int counter = 0;

            for (int i = 0; i < 4; i++)
            {
                int new_x = x + Helper.XYoff[i, 0];
                int new_y = y + Helper.XYoff[i, 1];
                const int size = Const.WHGrid;
                if (new_x < 0 || new_y < 0 || new_x >= size || new_y >= size)
                {
                    continue;
                }
                if (Grid[new_x, new_y] == GridState.EMPTY_ROAD)
                {
                    counter++;
                }
            }
            return counter;
        }

        /// <summary>
        /// Returns the first side index, in XYoff order, whose neighbour is road, or -1 when there
        /// is none. With roads on several sides the lowest index wins, so a cell with roads on
        /// sides 1 and 2 gets 1.
        /// </summary>
        private int GetBuildingOrientation(ref int[,] grid, int x, int y)
        {
            int orientation = -1;
            
            for (int i = 0; i < 4; i++)
            {
                int new_x = x + Helper.XYoff[i, 0];
                int new_y = y + Helper.XYoff[i, 1];
                const int size = Const.WHGrid;
                if (new_x < 0 || new_y < 0 || new_x >= size || new_y >= size)
                {
                    continue;
                }
                if (grid[new_x, new_y] == GridState.EMPTY_ROAD)
                {
                    orientation = i;
                    break;
                }
            }
            return orientation;
        }
        #endregion

        #region Used by Rendering
        /// <summary>
        /// True when the neighbour on the given side is on the grid and is road.
        /// </summary>
        private bool IsStreet(int x, int y, int orientation)
        {
            int size = Const.WHGrid;
            int new_x = x + Helper.XYoff[orientation, 0];
            int new_y = y + Helper.XYoff[orientation, 1];
            if (new_x < 0 || new_y < 0 || new_x >= size || new_y >= size)
            {
                return false;
            }
            if (Grid[new_x, new_y] == GridState.EMPTY_ROAD)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Based on the streets around the cell, find the code for the type of this cell.
        /// 
        ///  0  -- no street around.
        ///  1x -- straight street (0 = up and down, 1 = left and right).
        ///  2x -- two streets meeting at a corner.
        ///  3x -- three streets around.
        ///  40 -- all 4 streets around.
        ///  5x -- dead end.
        /// </summary>
        /// <returns>index to the street code</returns>
        public int GetCodeOfStreet(int x, int y)
        {
            int index = 0;

            // With one road the code is 50 plus that side, so a road only on the right gives 51.
            // With two roads only one of the six pairs can match, so later tests never override an
            // earlier hit. With three, the code is 30 plus the missing side in the order bottom,
            // left, up, right, so a cell missing only its left road gives 31.
            int streetCount = GetNumberOfStreets(x, y);
            switch (streetCount)
            {
                case 1:
                    if (IsStreet(x, y, (int)Orientation.Up))
                    {
                        index = 50;
                    }
                    else if (IsStreet(x, y, (int)Orientation.Right))
                    {
                        index = 51;
                    }
                    else if (IsStreet(x, y, (int)Orientation.Bottom))
                    {
                        index = 52;
                    }
                    else if (IsStreet(x, y, (int)Orientation.Left))
                    {
                        index = 53;
                    }
                    break;
                case 2:
                    if (IsStreet(x, y, (int)Orientation.Up) && IsStreet(x, y, (int)Orientation.Bottom))
                    {
                        index = 10;
                    }
                    if (IsStreet(x, y, (int)Orientation.Right) && IsStreet(x, y, (int)Orientation.Left))
                    {
                        index = 11;
                    }
                    if (IsStreet(x, y, (int)Orientation.Up) && IsStreet(x, y, (int)Orientation.Right))
                    {
                        index = 20;
                    }
                    if (IsStreet(x, y, (int)Orientation.Right) && IsStreet(x, y, (int)Orientation.Bottom))
                    {
                        index = 21;
                    }
                    if (IsStreet(x, y, (int)Orientation.Bottom) && IsStreet(x, y, (int)Orientation.Left))
                    {
                        index = 22;
                    }
                    if (IsStreet(x, y, (int)Orientation.Left) && IsStreet(x, y, (int)Orientation.Up))
                    {
                        index = 23;
                    }
                    break;
                case 3:
                    if (!IsStreet(x, y, (int)Orientation.Bottom))
                    {
                        index = 30;
                    }
                    if (!IsStreet(x, y, (int)Orientation.Left))
                    {
                        index = 31;
                    }
                    if (!IsStreet(x, y, (int)Orientation.Up))
                    {
                        index = 32;
                    }
                    if (!IsStreet(x, y, (int)Orientation.Right))
                    {
                        index = 33;
                    }
                    break;
                case 4:
                    index = 40;
                    break;

                default:
                    break;
            }
            return index;
        }
        #endregion

        /// <summary>
        /// Creates a gunman of kind num, with any value other than 0 and 1 treated like 2, with
        /// random looks and abilities, unless MaxOutlaws are already stored.
        /// </summary>
        private void AddGunman(int num, Vector3 position, float angle)
        {
            if (Outlaws == MaxOutlaws)
            {
                return;
            }
            GunmanData gm = new GunmanData(num, position, angle);
            int hat = Helper.Random.Next(Const.HatsCount);
            int body = 0;
            int gun = 0;
            // Each kind has its own body range: 0..3, 4..5, 6..7. Only kind 2 gets gun 1.
            if (num == 0)
            {
                body = Helper.Random.Next(4);
            }
            else if (num == 1)
            {
                body = Helper.Random.Next(4, 6);
            }
            else
            {
                body = Helper.Random.Next(6, 8);
                gun = 1;
            }
            // Holster count is 1 to 3; the part index and hat are drawn from 0 up to
            // OutlawPartCount and HatsCount, exclusive.
            int holsters = Helper.Random.Next(1, 4);
            gm.Initialize(Helper.Random.Next(Const.OutlawPartCount), body, holsters, gun, hat);

            // Height is 0.95..1.04 and bulk is 0.90..1.19.
            float height = 0.95f + Helper.Random.Next(10)/100f;
            float bulk = 0.90f + Helper.Random.Next(30)/100f;
            // Pitch is a uniform value from -0.2 up to 0.2.
            float pitch = (float)Helper.Random.NextDouble() * 0.4f - 0.2f;
            gm.SetConstitution(height, bulk, pitch);

            // Base stats rise by 35, 30 and 30 per kind, so kind 0 endurance is 20..29 and kind 2
            // endurance is 90..99. Bulk then adds 0 to 11.6 endurance and moves agility by +10
            // down to -19.
            float endurance = 20 + 35 * num + Helper.Random.Next(10);
            // Accuracy is 40 to 49 for kind 0 and 100 to 109 for kind 2. Kind 1 with draws of 5
            // and bulk 1.05 gets endurance 20 + 35 + 5 + 6 = 66 and agility 25 + 30 + 5 - 5 = 55.
            float agility = 25 + 30 * num + Helper.Random.Next(10);
            float accuracy = 40 + 30 * num + Helper.Random.Next(10);
            endurance += (bulk - 0.9f) * 40f;
            agility += (1 - bulk) * 100f;
            gm.SetAbilities(endurance, agility, accuracy);
            ObjOutlaw[Outlaws++] = gm;
        }

        /// <summary>
        /// Records beyond MaxBuildings are dropped without notice, so a run can end with fewer
        /// buildings than CreateBuildings laid out.
        /// </summary>
        private void AddBuilding(int num, Vector3 position, float angle)
        {
            if (Buildings < MaxBuildings)
            {
                ObjBuilding[Buildings++] = new BuildingData(num, position, angle);
            }
        }

        /// <summary>
        /// Records beyond MaxStuff are dropped without notice, while CreateStuff still marks their
        /// cells FILLED and counts them as placed.
        /// </summary>
        private void AddStuff(int num, Vector3 position, float angle)
        {                
            if (Stuff < MaxStuff)
            {
                ObjStuff[Stuff++] = new StuffData(num, position, angle);
            }
        }

        #region Unused

        /// <summary>
        /// Places a kind 0 gunman at ground height and angle 0 on each road cell inside the bounds;
        /// AddGunman's cap limits this to the free outlaw slots.
        /// </summary>
        private void DrawStreets(ref int[,] grid)
        {
            for (int y = Y0; y <= Y1; y++)
            {
                for (int x = X0; x <= X1; x++)
                {
                    if (grid[x, y] == GridState.EMPTY_ROAD)
                    {
                        Point pt = GameHelper.CityGridTo3D(x, y);
                        AddGunman(0, new Vector3(pt.X, 0, pt.Y), 0);
                    }
                }
            }
        }
        #endregion 
    }
}
