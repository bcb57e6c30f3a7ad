namespace XnaGame
{
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public class InputManager
{
    public readonly KeyboardState[] lastkeyState;
    public readonly KeyboardState[] keyState;
    public readonly GamePadState[] lastpadState;
    public readonly GamePadState[] padState;

    public InputManager()
    {
        this.lastkeyState = new KeyboardState[4];
        this.keyState = new KeyboardState[4];
        this.lastpadState = new GamePadState[4];
        this.padState = new GamePadState[4];
    }

    /// <summary>
    /// Must run once per frame before any query. Copying the current state into last is what makes
    /// the pressed checks detect a single-frame edge.
    /// </summary>
    public void Update()
    {
        int player;
        for (player = 0; player < 4; ++player)
        {
            this.lastkeyState[player] = this.keyState[player];
            // Keyboards are indexed per player in the same way as gamepads.
            this.keyState[player] = Keyboard.GetState((PlayerIndex)player);

            this.lastpadState[player] = this.padState[player];
            this.padState[player] = GamePad.GetState((PlayerIndex)player);
        }
    }

    // key

    public bool IsKeyDown(Keys key)
    {
        return this.keyState[(int)PlayerIndex.One].IsKeyDown(key);
    }

    public bool IsKeyPressed(Keys key)
    {
        return this.keyState[(int)PlayerIndex.One].IsKeyDown(key) && this.lastkeyState[(int)PlayerIndex.One].IsKeyUp(key);
    }

    public bool IsKeyDown(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        if (controllingPlayer != null)
        {
            playerIndex = controllingPlayer.Value;
            return this.keyState[(int)playerIndex].IsKeyDown(key);
        }
        // With no controlling player, players are tried in order One to Four. playerIndex reports
        // the first one that matches; if none match it is left as Four.
        return this.IsKeyDown(key, PlayerIndex.One, out playerIndex) ||
               this.IsKeyDown(key, PlayerIndex.Two, out playerIndex) ||
               this.IsKeyDown(key, PlayerIndex.Three, out playerIndex) ||
               this.IsKeyDown(key, PlayerIndex.Four, out playerIndex);
    }

    public bool IsKeyPressed(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        if (controllingPlayer != null)
        {
            playerIndex = controllingPlayer.Value;
            return this.keyState[(int)playerIndex].IsKeyDown(key) && this.lastkeyState[(int)playerIndex].IsKeyUp(key);
        }
        return this.IsKeyPressed(key, PlayerIndex.One, out playerIndex) ||
               this.IsKeyPressed(key, PlayerIndex.Two, out playerIndex) ||
               this.IsKeyPressed(key, PlayerIndex.Three, out playerIndex) ||
               this.IsKeyPressed(key, PlayerIndex.Four, out playerIndex);
    }

    // button

    public bool IsButtonDown(int player, Buttons button)
    {
        return this.padState[player].IsButtonDown(button);
    }

    public bool IsButtonPressed(int player, Buttons button)
    {
        return this.padState[player].IsButtonDown(button) && this.lastpadState[player].IsButtonUp(button);
    }

    public bool IsButtonDown(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        if (controllingPlayer != null)
        {
            playerIndex = controllingPlayer.Value;
            return this.padState[(int)playerIndex].IsButtonDown(button);
        }
        return this.IsButtonDown(button, PlayerIndex.One, out playerIndex) ||
               this.IsButtonDown(button, PlayerIndex.Two, out playerIndex) ||
               this.IsButtonDown(button, PlayerIndex.Three, out playerIndex) ||
               this.IsButtonDown(button, PlayerIndex.Four, out playerIndex);
    }

    public bool IsButtonPressed(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        if (controllingPlayer != null)
        {
            playerIndex = controllingPlayer.Value;
            return this.padState[(int)playerIndex].IsButtonDown(button) && this.lastpadState[(int)playerIndex].IsButtonUp(button);
        }
        return this.IsButtonPressed(button, PlayerIndex.One, out playerIndex) ||
               this.IsButtonPressed(button, PlayerIndex.Two, out playerIndex) ||
               this.IsButtonPressed(button, PlayerIndex.Three, out playerIndex) ||
               this.IsButtonPressed(button, PlayerIndex.Four, out playerIndex);
    }

    // stick

    public Vector2 LeftStick(int player)
    {
        return this.padState[player].ThumbSticks.Left;
    }

    public Vector2 RightStick(int player)
    {
        return this.padState[player].ThumbSticks.Right;
    }

    // trigger

    public bool IsTriggerLeftPressed(int player)
    {
        GamePadTriggers triggers = this.padState[player].Triggers;
        if (triggers.Left > 0.0f)
        {
            triggers = this.lastpadState[player].Triggers;
            return triggers.Left == 0.0f;
        }
        return false;
    }

    public bool IsTriggerRightPressed(int player)
    {
        GamePadTriggers triggers = this.padState[player].Triggers;
        if (triggers.Right > 0.0f)
        {
            triggers = this.lastpadState[player].Triggers;
            return triggers.Right == 0.0f;
        }
        return false;
    }

    public bool IsTriggerLeftDown(int player)
    {
        GamePadTriggers triggers = this.padState[player].Triggers;
        return triggers.Left > 0.0f;
    }

    public bool IsTriggerRightDown(int player)
    {
        GamePadTriggers triggers = this.padState[player].Triggers;
        return triggers.Right > 0.0f;
    }

    public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        return this.IsKeyPressed(Keys.Space, controllingPlayer, out playerIndex) ||
               this.IsKeyPressed(Keys.Enter, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.A, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.Start, controllingPlayer, out playerIndex);
    }

    public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        return this.IsKeyPressed(Keys.Escape, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.B, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.Back, controllingPlayer, out playerIndex);
    }

    public bool IsMenuUp(PlayerIndex? controllingPlayer)
    {
        PlayerIndex playerIndex;
        return this.IsKeyPressed(Keys.Up, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
    }

    public bool IsMenuDown(PlayerIndex? controllingPlayer)
    {
        PlayerIndex playerIndex;
        return this.IsKeyPressed(Keys.Down, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
    }

    public bool IsMenuRight(PlayerIndex? controllingPlayer)
    {
        PlayerIndex playerIndex;
        return this.IsKeyPressed(Keys.Right, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.DPadRight, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex);
    }

    public bool IsMenuLeft(PlayerIndex? controllingPlayer)
    {
        PlayerIndex playerIndex;
        return this.IsKeyPressed(Keys.Left, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.DPadLeft, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex);
    }

    public bool IsPauseGame(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        return this.IsKeyPressed(Keys.Escape, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.Back, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.Start, controllingPlayer, out playerIndex);
    }

    /// <summary>
    /// Escape also counts as Start here, matching the pause mapping.
    /// </summary>
    public bool IsStartPressed(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        return this.IsKeyPressed(Keys.Escape, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.Start, controllingPlayer, out playerIndex);
    }

    public bool IsBackPressed(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        return this.IsKeyPressed(Keys.Tab, controllingPlayer, out playerIndex) ||
               this.IsButtonPressed(Buttons.Back, controllingPlayer, out playerIndex);
    }
}

public class GameData
{
    public PlayerData[] Player = new PlayerData[4];
    public int Tour;
    public int Difficulty;
    public List<City> CityList = new List<City>(30);
    public int CitySelected;
    public float CameraAzimuth;

    public List<ScoreData> HiScores = new List<ScoreData>(10);
    public GameOptions Options = new GameOptions();

    private int[] StarCount = new int[5];

    /// <summary>
    /// Inclusive sum: StarOffset(0) is StarCount[0], not 0.
    /// </summary>
    private int StarOffset(int star)
    {
        int result = 0;
        for (int i = 0; i <= star; ++i)
        {
            result += this.StarCount[i];
        }
        return result;
    }

    public List<CityData> Cities = new List<CityData>(100);
    public XObjectPool Objects3D = new XObjectPool(128);

    public GameData()
    {
        this.LoadCities();
        this.Options.SetDefaults();
    }

    public void Release()
    {
        this.Cities.Clear();
        this.Objects3D.Release();
    }

    /// <summary>
    /// Null and inactive slots are both treated as not playing.
    /// </summary>
    public bool IsPlayerActive(int index)
    {
        if (this.Player[index] == null)
        {
            return false;
        }
        return this.Player[index].Active;
    }

    /// <summary>
    /// Returns the first head index 0–3 that no existing player of the same gender uses. If all
    /// four are taken it falls back to 0.
    /// </summary>
    public int GetHeadUnique(int gender)
    {
        for (int i = 0; i < 4; ++i)
        {
            bool used = false;
            for (int j = 0; j < 4; ++j)
            {
                if (this.Player[j] != null &&
                    this.Player[j].Head == i &&
                    this.Player[j].Gender == gender)
                {
                    used = true;
                    break;
                }
            }
            if (!used)
            {
                return i;
            }
        }
        return 0;
    }

    public bool IsPlayerUnique(int index)
    {
        for (int i = 0; i < 4; ++i)
        {
            if (i != index)
            {
                if (this.Player[i] != null &&
                    this.Player[i].Head == this.Player[index].Head &&
                    this.Player[i].Gender == this.Player[index].Gender)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Only the player matching StartPlayer starts active; the others are created inactive.
    /// </summary>
    public void AddPlayer(int index)
    {
        this.Player[index] = null;
        PlayerInit initData = this.Options.Player[index];
        int head = initData.Head;
        this.Player[index] = new PlayerData(Vector3.Zero, 0.0f);
        if (index == (int)GameApp.Instance.StartPlayer.Value)
        {
            this.Player[index].Active = true;
        }
        else
        {
            this.Player[index].Active = false;
        }
        this.Player[index].Gender = initData.Gender;
        this.Player[index].Head = head;
        // On a clash the replacement head drives appearance, constitution and abilities. The Head
        // field keeps the value that was requested.
        if (!this.IsPlayerUnique(index))
        {
            head = this.GetHeadUnique(initData.Gender);
        }
        this.Player[index].Initialize(head, initData.Body, initData.Holsters, initData.Gun, initData.Hat);
        this.Player[index].SetConstitution(Const.PlayerConstitution[head, 0], Const.PlayerConstitution[head, 1], Const.PlayerConstitution[head, 2]);
        this.Player[index].SetAbilities(Const.PlayerAbilities[head, 0], Const.PlayerAbilities[head, 1], Const.PlayerAbilities[head, 2]);
        // Three holsters cost 10 accuracy. The penalty is applied after SetAbilities, which sets
        // the base values.
        if (this.Player[index].Holsters == 3)
        {
            this.Player[index].Accuracy -= 10.0f;
        }
    }

    public void ResetPlayers()
    {
        for (int i = 0; i < 4; ++i)
        {
            if (this.Player[i] != null)
            {
                this.Player[i].Score = 0;
                int head = this.Player[i].Head;
                // SetAbilities restores the base values, so the holster penalty has to be applied
                // again here.
                this.Player[i].SetAbilities(Const.PlayerAbilities[head, 0], Const.PlayerAbilities[head, 1], Const.PlayerAbilities[head, 2]);
                if (this.Player[i].Holsters == 3)
                {
                    this.Player[i].Accuracy -= 10.0f;
                }
                this.Player[i].XP = 0;
                this.Player[i].Stats.Reset();
            }
        }
    }

    private int CityCompletedCount()
    {
        int count = 0;
        foreach (City city in this.CityList)
        {
            if (city.Completed)
            {
                ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// Builds the tour from each star group in turn. groupStart is the first index of the current
    /// group in Cities. The bag is reset to the size of that group, so the drawn number is added to
    /// groupStart to reach a city of the right rating.
    /// </summary>
    public void NewGame(int tour, int difficulty)
    {
        this.Tour = tour;
        this.Difficulty = difficulty;
        this.CityList.Clear();
        RandomBag bag = new RandomBag(30);
        int groupStart = 0;
        for (int star = 0; star < 5; ++star)
        {
            int count = Const.CityStars[tour, star];
            bag.Reset(this.StarCount[star]);
            for (int i = 0; i < count; ++i)
            {
                int index = bag.GetNumber() + groupStart;
                CityData data = this.Cities[index];
                this.CityList.Add(new City(data));
            }
            // Advance past this group so the next star draws from its own range.
            groupStart += this.StarCount[star];
        }
        this.CitySelected = 0;
    }

    public bool LoadGame(int slot)
    {
        // The list is cleared before loading so cities are not appended to the running game's
        // list.
        this.CityList.Clear();
        return GameApp.Instance.StorageManager.LoadFile(Global.ContainerName, Global.FilenameSave(slot), new FileAction(this.LoadData));
    }

    public void SaveGame(int slot)
    {
        GameApp.Instance.StorageManager.SaveFile(Global.ContainerName, Global.FilenameSave(slot), new FileAction(this.SaveData));
    }

    public bool SaveSlotExists(int slot)
    {
        return GameApp.Instance.StorageManager.FileExists(Global.ContainerName, Global.FilenameSave(slot));
    }

    /// <summary>
    /// Ending a game records scores and then removes the save in slot 0.
    /// </summary>
    public void EndGame(bool killed)
    {
        this.UpdateHiScores(killed);
        GameApp.Instance.StorageManager.DeleteFile(Global.ContainerName, Global.FilenameSave(0));
    }

    /// <summary>
    /// Fields must be read in exactly the order SaveData writes them: time, four null-flag/player
    /// pairs, tour, difficulty, selection, completed count, then the cities.
    /// </summary>
    private void LoadData(Stream stream)
    {
        XBinaryReader reader = new XBinaryReader(stream);
        DateTime time = reader.ReadDateTime();
        for (int i = 0; i < 4; ++i)
        {
            bool notNull = reader.ReadBoolean();
            // Slots saved as empty are cleared, so no player from the current session survives a
            // load.
            this.Player[i] = null;
            if (notNull)
            {
                PlayerData player = new PlayerData(Vector3.Zero, 0.0f);
                player.LoadData(reader);
                this.Player[i] = player;
            }
        }
        this.Tour = reader.ReadInt32();
        this.Difficulty = reader.ReadInt32();

        this.CitySelected = reader.ReadInt32();

        int completed = reader.ReadInt32();

        int count = reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            City city = new City();
            city.LoadData(reader);
            this.CityList.Add(city);
        }
        reader.Close();
    }

    /// <summary>
    /// Any change to this layout must be mirrored in LoadData, or older saves will misread.
    /// </summary>
    private void SaveData(Stream stream)
    {
        XBinaryWriter writer = new XBinaryWriter(stream);
        DateTime time = System.DateTime.Now;
        writer.Write(time);
        for (int i = 0; i < 4; ++i)
        {
            if (this.Player[i] == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                this.Player[i].SaveData(writer);
            }
        }
        writer.Write(this.Tour);
        writer.Write(this.Difficulty);
        writer.Write(this.CitySelected);
        writer.Write(this.CityCompletedCount());
        writer.Write(this.CityList.Count);
        foreach (City city in this.CityList)
        {
            city.SaveData(writer);
        }
        writer.Close();
    }

    public void LoadHiScores()
    {
        this.HiScores.Clear();
        GameApp.Instance.StorageManager.LoadFile(Global.ContainerName, Global.FilenameHiScores, new FileAction(this.LoadHiScoreData));
    }

    private void LoadHiScoreData(Stream stream)
    {
        XBinaryReader reader = new XBinaryReader(stream);
        int count = reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            ScoreData hiScore =  new ScoreData();
            hiScore.Player = new PlayerData(Vector3.Zero, 0.0f);
            hiScore.Player.LoadData(reader);
            hiScore.Killed = reader.ReadBoolean();
            hiScore.Difficulty = reader.ReadInt32();
            hiScore.Tour = reader.ReadInt32();

            this.HiScores.Add(hiScore);
        }
        reader.Close();
    }

    /// <summary>
    /// Must stay in step with LoadHiScoreData: count first, then player, killed, difficulty and
    /// tour for each entry.
    /// </summary>
    private void SaveHiScoreData(Stream stream)
    {
        XBinaryWriter writer = new XBinaryWriter(stream);
        writer.Write(this.HiScores.Count);
        foreach (ScoreData hiScore in this.HiScores)
        {
            hiScore.Player.SaveData(writer);
            writer.Write(hiScore.Killed);
            writer.Write(hiScore.Difficulty);
            writer.Write(hiScore.Tour);
        }
        writer.Close();
    }

    /// <summary>
    /// The table is kept sorted from best to worst and holds at most 8 entries. On equal scores, a
    /// player who survived ranks above one who was killed. When both survived or both were killed,
    /// the shorter time ranks higher.
    /// </summary>
    public void UpdateHiScores(bool killed)
    {
        int maxhiscores = 8;
        for (int p = 0; p < 4; ++p)
        {
            if (this.Player[p] != null && this.Player[p].Score != 0)
            {
                // A score enters only if there is room, or if it beats the current last entry.
                if (this.HiScores.Count < maxhiscores ||
                    this.Player[p].Score > this.HiScores[this.HiScores.Count - 1].Player.Score)
                {
                    ScoreData hiScore = new ScoreData();
                    // The entry stores a copy, so later changes to the player leave it as it is.
                    hiScore.Player = this.Player[p].Clone();
                    hiScore.Killed = killed;
                    hiScore.Difficulty = this.Difficulty;
                    hiScore.Tour = this.Tour;
                    for (int s = 0; s < maxhiscores; ++s)
                    {
                        if (s >= this.HiScores.Count)
                        {
                            this.HiScores.Add(hiScore);
                            break;
                        }
                        if (this.Player[p].Score > this.HiScores[s].Player.Score)
                        {
                            this.HiScores.Insert(s, hiScore);
                            break;
                        }
                        if (this.Player[p].Score == this.HiScores[s].Player.Score)
                        {
                            if (!killed && this.HiScores[s].Killed)
                            {
                                this.HiScores.Insert(s, hiScore);
                                break;
                            }
                            // If the score ties but no rule puts the new entry first, the loop
                            // moves on and it goes after this one.
                            if ((!killed && !this.HiScores[s].Killed) || (killed && this.HiScores[s].Killed))
                            {
                                if (this.Player[p].Stats.Time < this.HiScores[s].Player.Stats.Time)
                                {
                                    this.HiScores.Insert(s, hiScore);
                                    break;
                                }
                            }
                        }
                    }
                    // At most one entry is added per player, so removing index 8 restores the cap.
                    if (this.HiScores.Count > maxhiscores)
                    {
                        this.HiScores.RemoveAt(maxhiscores);
                    }
                }
            }
        }
        GameApp.Instance.StorageManager.SaveFile(Global.ContainerName, Global.FilenameHiScores, new FileAction(this.SaveHiScoreData));
    }

    /// <summary>
    /// Cities from the data file are kept grouped by star rating, in ascending star order, as they
    /// are read.
    /// </summary>
    private void LoadCities()
    {
        try
        {
            Stream stream = TitleContainer.OpenStream("Content\\cities.dat");
            XBinaryReader reader = new XBinaryReader(stream);
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                CityData cityData;
                cityData.Name = reader.ReadString();
                cityData.Position = reader.ReadVector2();
                cityData.Stars = reader.ReadInt32();

                // StarOffset sums the counts up to and including this star, so the insert lands at
                // the end of that star's group. For example, with counts {3,2,...}, a new 1-star
                // city goes to index 5, and the 2-star and higher groups shift right. The count is
                // incremented after the insert, so the offset excludes the city being added.
                int index = this.StarOffset(cityData.Stars);
                this.Cities.Insert(index, cityData);
                ++this.StarCount[cityData.Stars];
            }
            reader.Close();
            stream.Close();
        }
        catch (FileNotFoundException)
        {
        }
    }
}

public class XSkinnedEffect : XEffect
{
    public const int MaxBones = 72;
    EffectParameter bonesParam;

    /// <summary>
    /// Only 4 weights per vertex are accepted; any other value throws.
    /// </summary>
    public int WeightsPerVertex
    {
        get
        {
            return this.weightsPerVertex;
        }
        set
        {
            if (value != 4)
            {
                throw new ArgumentOutOfRangeException("value");
            }
            this.weightsPerVertex = value;
        }
    }
    int weightsPerVertex = 4;

    /// <summary>
    /// Every bone starts as identity, so an unanimated mesh draws in its bind pose.
    /// </summary>
    public XSkinnedEffect(Effect effect)
        : base(effect)
    {
        this.bonesParam = this.Parameters["Bones"];

        Matrix[] identity = new Matrix[MaxBones];
        for (int i = 0; i < MaxBones; ++i)
        {
            identity[i] = Matrix.Identity;
        }
        this.SetBoneTransforms(identity);
    }

    /// <summary>
    /// An empty array is rejected like null. More than 72 matrices throws.
    /// </summary>
    public void SetBoneTransforms(Matrix[] boneTransforms)
    {
        if (boneTransforms == null || boneTransforms.Length == 0)
        {
            throw new ArgumentNullException("boneTransforms");
        }
        if (boneTransforms.Length > MaxBones)
        {
            throw new ArgumentException();
        }
        this.bonesParam.SetValue(boneTransforms);
    }

    /// <summary>
    /// M44 is forced to 1 on every returned matrix, whatever value was read back.
    /// </summary>
    public Matrix[] GetBoneTransforms(int count)
    {
        if (count <= 0 || count > MaxBones)
        {
            throw new ArgumentOutOfRangeException("count");
        }
        Matrix[] transforms = this.bonesParam.GetValueMatrixArray(count);

        for (int i = 0; i < transforms.Length; ++i)
        {
            transforms[i].M44 = 1;
        }
        return transforms;
    }
}

public class XSkinnedMaterialContentTypeReader : ContentTypeReader<XSkinnedEffect>
{
    protected override XSkinnedEffect Read(ContentReader input, XSkinnedEffect existingInstance)
    {
        Effect effect = input.ReadExternalReference<Effect>();

        IGraphicsDeviceService service = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));

        XSkinnedEffect skinnedEffect = new XSkinnedEffect(effect);

        skinnedEffect.DiffuseColor = input.ReadVector3();

        // A positive value means a texture reference follows in the stream. Reading it or not must
        // match what the writer emitted.
        int numTex = input.ReadInt32();

        if (numTex > 0)
        {
            skinnedEffect.Texture = input.ReadExternalReference<Texture2D>();
        }
        // Falls back to a shared null texture, so the material always has a texture bound.
        if (skinnedEffect.Texture == null)
        {
            skinnedEffect.Texture = GameApp.Instance.Res.NullTexture;
        }
        skinnedEffect.SetDefaultParams();
        return skinnedEffect;
    }
}

public class SpringCamera : CameraBase
{
    // Set some defaults.
    public float Radius = 1000;
    public float RadiusMin = 1000;
    public float RadiusMax = 2000;
    public float Azimuth;
    public float Zenith;
    public float ZenithMin = MathHelper.ToRadians(35);
    public float ZenithMax = MathHelper.ToRadians(80);

    private float Stiffness = 1800.0f;
    private float Damping = 600.0f;
    private float Mass = 50.0f;

    private Vector3 positionOffset;
    private Vector3 targetOffset;

    private Vector3 desiredPosition;
    private Vector3 Velocity;

    private int controllingPlayer;

    private bool Multiplayer;

    public SpringCamera(float aspectRatio)
        : base(1, 20000, aspectRatio)
    {
    }

    /// <summary>
    /// Spherical offset from the look-at point: Zenith is the elevation and Azimuth the heading
    /// around Y. For example, Radius 1000 at 35° gives a height of about 574 and a ground range of
    /// about 819.
    /// </summary>
    protected void UpdatePositionOffset()
    {
        float Range = this.Radius * (float)System.Math.Cos(this.Zenith);
        this.positionOffset.X = Range * (float)System.Math.Sin(this.Azimuth);
        this.positionOffset.Y = this.Radius * (float)System.Math.Sin(this.Zenith);
        this.positionOffset.Z = Range * (float)System.Math.Cos(this.Azimuth);

        // 400·cot(Zenith). At the multiplayer minimum of 50° this is about 336 units; it grows
        // without bound as Zenith approaches 0.
        Range = 400.0f * (float)System.Math.Tan(MathHelper.PiOver2 - this.Zenith);
        this.targetOffset = new Vector3(Range * (float)System.Math.Sin(this.Azimuth),
                              0.0f,
                              Range * (float)System.Math.Cos(this.Azimuth));
    }

    /// <summary>
    /// Velocity is cleared so no motion carries over from the previous player or target.
    /// </summary>
    public void Reset(int player, Vector3 target, float radius, float azimuth, float zenith)
    {
        this.controllingPlayer = player;

        this.Velocity = Vector3.Zero;

        // With Radius 0 the offset is zero, so the eye is placed on the target itself. Radius is
        // then restored, and later Update calls spring the eye out to the real distance; until
        // then the view looks from that distance, as a view from the target itself has no
        // direction.
        this.Radius = 0;
        this.Azimuth = azimuth;
        this.Zenith = zenith;
        this.UpdatePositionOffset();

        // find the eye position (based on the lookat).
        this.LookAt = target;
        this.desiredPosition = this.positionOffset + this.LookAt;
        this.Position = this.desiredPosition;

        this.Radius = radius;
        this.UpdatePositionOffset();

        this.View = Matrix.CreateLookAt(this.LookAt + this.positionOffset, this.LookAt, Up);
    }

    public void SetPosition(float radius, float azimuth, float zenith)
    {
        this.Radius = radius;
        this.Azimuth = azimuth;
        this.Zenith = zenith;
        this.UpdatePositionOffset();
    }

    public void HandleInput(InputManager input, float elapsedSeconds)
    {
        bool changed = false;

        // DPad left/right turns the camera at 1 radian per second of held time. Azimuth is wrapped
        // so it stays within [-π, π].
        if (input.padState[this.controllingPlayer].DPad.Right == ButtonState.Pressed)
        {
            this.Azimuth += elapsedSeconds;
            if (this.Azimuth > MathHelper.Pi)
                this.Azimuth -= MathHelper.TwoPi;
            changed = true;
        }
        if (input.padState[this.controllingPlayer].DPad.Left == ButtonState.Pressed)
        {
            this.Azimuth -= elapsedSeconds;
            if (this.Azimuth < -MathHelper.Pi)
                this.Azimuth += MathHelper.TwoPi;
            changed = true;
        }

        // Only stick deflections beyond ±0.7 tilt the camera. Pushing up lowers Zenith, which
        // brings the eye down toward the ground.
        float y =  input.padState[this.controllingPlayer].ThumbSticks.Right.Y;
        if (y > 0.7f || y < -0.7f)
        {
            this.Zenith = MathHelper.Clamp(this.Zenith - y * elapsedSeconds, this.ZenithMin, this.ZenithMax);
            changed = true;
        }

        // Zoom is available only in single player. In split screen the radius is driven toward
        // RadiusMin instead.
        if (!this.Multiplayer)
        {
            if (input.padState[this.controllingPlayer].DPad.Up == ButtonState.Pressed)
            {
                this.Radius = MathHelper.Clamp(this.Radius - 1000 * elapsedSeconds, this.RadiusMin, this.RadiusMax);
                changed = true;
            }
            if (input.padState[this.controllingPlayer].DPad.Down == ButtonState.Pressed)
            {
                this.Radius = MathHelper.Clamp(this.Radius + 1000 * elapsedSeconds, this.RadiusMin, this.RadiusMax);
                changed = true;
            }
        }
        else
        {
            // 2 or 4 players - Radius changed
            if (this.Radius < this.RadiusMin)
            {
                // Rises at 1000 units/s and is clamped so it stops exactly at RadiusMin. It is
                // never lowered here.
                this.Radius += 1000 * elapsedSeconds;
                if (this.Radius > this.RadiusMin)
                {
                    this.Radius = this.RadiusMin;
                }
                changed = true;
            }
            // 2 or 4 players - Zenith changed
            if (this.Zenith < this.ZenithMin)
            {
                // Rises at 1 radian per second, clamped at ZenithMin.
                this.Zenith += 1 * elapsedSeconds;
                if (this.Zenith > this.ZenithMin)
                {
                    this.Zenith = this.ZenithMin;
                }
                changed = true;
            }
        }

        // The offsets are recomputed only when an angle or the radius changed this frame.
        if (changed)
        {
            this.UpdatePositionOffset();
        }
    }

    /// <summary>
    /// Called once per frame. The multiplayer flag changes the lower limits first, then input is
    /// handled, then the eye springs toward the new desired position.
    /// </summary>
    public void Update(Vector3 target, GameTime gameTime, InputManager input, bool multiplayer)
    {
        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // Limits change only when the mode flips. Split screen raises the minimums to 2000 units
        // and 50°. HandleInput then eases Radius and Zenith up to the new minimums instead of
        // jumping.
        if (multiplayer != this.Multiplayer)
        {
            this.Multiplayer = multiplayer;
            if (!multiplayer)
            {
                this.RadiusMin = 1000;
                this.ZenithMin = MathHelper.ToRadians(35);
            }
            else
            {
                this.RadiusMin = 2000;
                this.ZenithMin = MathHelper.ToRadians(50);
            }
        }

        this.HandleInput(input, elapsed);

        // find the eye position based on the lookat.
        this.LookAt = target;

        // In split screen the look-at point is pushed along the azimuth by targetOffset. This
        // shifts the framing while the eye keeps the same offset from that point.
        if (multiplayer)
        {
            this.LookAt += this.targetOffset;
        }

        this.desiredPosition = this.LookAt + this.positionOffset;

        // position the eye cam with a bit of a spring for smoothiness.
        Vector3 diff;
        Vector3 Force;
        Vector3 Accel;
        diff = this.Position - this.desiredPosition;

        // Snap instead of spring when the eye is within 1 unit of its goal, or after a frame
        // longer than 0.1 s. A long step would let the explicit integration overshoot. For
        // example, with stiffness 1800, mass 50 and a 0.5 s step, a 100-unit gap gives a velocity
        // change of 1800 units/s, which travels 900 units in one step.
        if (diff.Length() < 1 || elapsed > 0.1f)
        {
            this.Position = this.desiredPosition;
        }
        else
        {
            // Damped spring, F = -k·x - c·v. With k 1800, c 600 and m 50, a 10-unit gap at rest
            // gives 360 units/s² of acceleration back toward the goal.
            Force = -this.Stiffness * diff - this.Damping * this.Velocity;
            Accel = Force / this.Mass;

            // Velocity is updated before position (semi-implicit Euler), so this step already
            // moves by the new velocity.
            this.Velocity += Accel * elapsed;
            this.Position += this.Velocity * elapsed;
        }

        this.View = Matrix.CreateLookAt(this.Position, this.LookAt, Up);
    }
}
}
