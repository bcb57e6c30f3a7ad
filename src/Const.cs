/*
 * Holds game-wide constants and lookup tables: sound names, interface and player colours, screen
 * size, frame rate, per-player factor tables, city counts per tour, building widths and colour
 * palettes. Two helpers convert between a consecutive building number and a code that places each
 * group of 15 buildings in its own block of TotalNumberOfCities. Most tables are static fields
 * rather than readonly, so any code can reassign their elements at run time.
 */
using Microsoft.Xna.Framework;

namespace XnaGame
{
    public enum ScoreBonusTypes { CityCompleted = 3 }

    public class Const
    {
        public const int PlayerPartCount = 4;
        public const int OutlawPartCount = 8;
        public const int HatsCount = 10;
        
        public const int WHGrid = 22;
        public const int WHFrame = 1000;

        /// <summary>
        /// Static and not readonly, like the colour and table fields below, so these values are
        /// shared and mutable.
        /// </summary>
        public static string[] soundENames = new string[] { "select", "cancel", "menu", "fire", "fire0", "reload", "glass", "hit0", "hit1", "die0", "die1" };
        public static Color MenuTitle = new Color(163, 110, 50, 64);
        public static Color MenuTitleDark = new Color(32, 16, 16, 192);
        public static Color DarkBrown = new Color(64, 40, 10);
        public static Color WoodLight = new Color(96, 60, 18, 16);
        public static Color WoodDark = new Color(33, 20, 5, 255);
        public static Color ShadowColor = new Color(16, 16, 16, 64);

        /// <summary>
        /// Four entries, the same count as PlayerPartCount and the rows of PlayerConstitution and
        /// PlayerAbilities.
        /// </summary>
        public static Color[] PlayerColor = new Color[] { Color.Red, Color.Green, Color.Blue, Color.Yellow };

        public static int ScreenWidth = 1280;
        public static int ScreenHeight = 720;

        public static long gameFPS = 30;

        /// <summary>
        /// Four rows of three factors each; both tables are indexed [row, column].
        /// </summary>
        public static float[,] PlayerConstitution = new float[,]{ {1f, 1f, 0f }, {1.05f, 0.95f, 0.1f}, {0.98f, 1.1f, -0.05f}, {0.95f, 1f, -0.1f} };
        public static float[,] PlayerAbilities = new float[,] { {50f, 50f, 50f}, {40f, 60f, 50f}, {60f, 40f, 50f}, {70f, 30f, 50f} };

        public const int TotalNumberOfCities = 100;
        
        /// <summary>
        /// Three rows (tours 0 to 2) of five counts; GetNumberOfCities sums one row.
        /// </summary>
        public static int[,] CityStars = {{3, 2, 2, 2, 1}, { 5, 5, 4, 4, 2}, {8, 7, 6, 5, 4}};
        /// <summary>
        /// Sums the five counts of one row: tour 0 gives 3+2+2+2+1 = 10, tour 1 gives 20, tour 2
        /// gives 30. Any tour outside 0..2 throws IndexOutOfRangeException.
        /// </summary>
        public static int GetNumberOfCities(int tour)
        {
            int total = 0;
            for (int i = 0; i < 5; i++)
            {
                total += CityStars[tour, i];
            }

            return total;
        }
        
        /// <summary>
        /// Three rows of ten increments. MaxAbilityInc has ten entries that fall from 10 to 1.
        /// </summary>
        public static int[,] AbilityInc = { {1, 1, 1, 1, 2, 3, 4, 5, 6, 8}, {1, 2, 3, 4, 5, 6, 7, 8, 10, 12}, {15, 20, 25, 30, 40, 50, 60, 70, 80, 90} };
        public static int[] MaxAbilityInc = { 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 };

        public static int[] ScoreBonus = { 1000, 2000, 3000, 5000 };

        /// <summary>
        /// Fifteen rows of two widths, the same count as the group size used by GetBuildingCode.
        /// </summary>
        public static int[,] BuildingWidth = { { 660, 600 }, 
                                               { 680, 640 }, 
                                               { 720, 640 }, 
                                               { 700, 600 }, 
                                               { 640, 600 }, 
                                               { 600, 600 }, 
                                               { 600, 600 }, 
                                               { 600, 600 }, 
                                               { 540, 540 }, 
                                               { 520, 520 }, 
                                               { 520, 520 }, 
                                               { 520, 520 }, 
                                               { 520, 520 }, 
                                               { 600, 600 },
                                               { 600, 600 } };

        /// <summary>
        /// Twelve RGB colours with components in the 0..1 range; ColorExt below holds four more.
        /// </summary>
        public static Vector3[] ColorInt = { new Vector3(0.6f, 0.25f, 0.2f), 
                                             new Vector3(0.8f, 0.2f, 0.15f),
                                             new Vector3(0.8f, 0.55f, 0.15f),
                                             new Vector3(0.95f, 0.7f, 0.35f),
                                             new Vector3(1.0f, 0.95f, 0.55f),  
                                             new Vector3(0.7f, 0.75f, 0.35f), 
                                             new Vector3(0.3f, 0.55f, 0.4f), 
                                             new Vector3(0.3f, 0.75f, 0.7f), 
                                             new Vector3(0.0f, 0.55f, 0.6f), 
                                             new Vector3(0.55f, 0.9f, 0.95f),
                                             new Vector3(0.3f, 0.45f, 0.75f), 
                                             new Vector3(0.6f, 0.35f, 0.95f) };

        public static Vector3[] ColorExt = { new Vector3(0.6f, 0.4f, 0.3f), new Vector3(0.9f, 0.7f, 0.5f), new Vector3(0.7f, 0.6f, 0.4f), new Vector3(0.8f, 0.6f, 0.4f) };

        /// <summary>
        /// Degrees for four orientations, in steps of 90 from 180 down to -90.
        /// </summary>
        public static float[] OrientationAngle = { 180f, 90f, 0f, -90f };

        /// <summary>
        /// Splits num into groups of 15 and puts each group in its own block of
        /// TotalNumberOfCities. Example: num 37 gives group 2 and remainder 7, so the code is
        /// 2*100+7 = 207.
        /// </summary>
        public static int GetBuildingCode(int num)
        {
            int group = num / 15;
            int remainder = num - group * 15;
            return (group * TotalNumberOfCities) + remainder;
        }

        /// <summary>
        /// Reverses GetBuildingCode: 207 gives group 2 and remainder 7, so 2*15+7 = 37. A code
        /// whose remainder is 15 or more does not round-trip; for example, 120 gives 15+20 = 35,
        /// and GetBuildingCode maps 35 to 205.
        /// </summary>
        public static int GetBuildingNum(int code)
        {
            int group = code / TotalNumberOfCities;
            int remainder = code - (group * TotalNumberOfCities);
            return group * 15 + remainder;
        }
    }
}
