/*
 * A pickup box taken from the Objects3D pool. AddSupply rolls its type and amount, and Create
 * places it. Update grows the box in while it rises 50 units, spins it, and shrinks it after
 * pickup. OnPlayerOver adds its ammo or first-aid kits to the gunman, capped at 99.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
#endregion

namespace XnaGame
{
  class SupplyBox : XObject
  {
    public int Type;
    private int Amount;
    private float Angle;
    private float Scale;
    /// <summary>
    /// Only state 1 can be picked up, and only the end of state 2 makes Update return true.
    /// </summary>
    private int State; // -1 invalid, 0 appearing, 1 normal, 2 hidding

    public SupplyBox()
    {
      Interactive = true;
      State = -1;
      SetBBTree(GameApp.Instance.Res.Supplies, "mesh01", Vector3.Zero, 0.0f);
    }

    public static void AddSupply(Vector3 position, bool inside)
    {
      // The roll of 0 to 2 gives ammo (type 0) on 1 or 2 and first aid (type 1) on 0, so ammo
      // comes two times in three.
      int type = Helper.Random.Next(3);

      if (type > 0) type = 0;
      else type = 1;

      int amount = 0;

      if (type == 0)
      {
        // Ammo gives 6 or 12 rounds inside and 3 to 12 outside.
        if (inside)
          amount = 6 * Helper.Random.Next(1, 3);
        else
          amount = Helper.Random.Next(3, 13);
      }
      else
      {
        if (inside)
          amount = Helper.Random.Next(2, 7);
        else
          amount = Helper.Random.Next(0, 6);

        // After halving, first aid gives 1 to 3 kits inside (2 to 6 halved). Outside it gives 0 to
        // 2, which the clamp raises to 1 to 2.
        amount /= 2;
        amount = MathHelper.Clamp(amount, 1, 3);
      }

      Create(type, position, amount);
    }

    public static void Create(int type, Vector3 position, int amount)
    {
      // Nothing is spawned when the pool gives back no SupplyBox.
      SupplyBox box = GameApp.Instance.GData.Objects3D.Get() as SupplyBox;
      if (box == null) return;

      float angle = Helper.Random.Next(360);

      if (type == 0)
        box.UpdateBBTree("mesh00", position, angle);
      else
        box.UpdateBBTree("mesh01", position, angle);

      box.Type = type;
      box.Angle = angle;
      box.Scale = 0.0f;
      box.Amount = amount;
      box.State = 0;
    }

    public override bool Update(GameTime gameTime, XObjectPool objects3D)
    {
      float time = (float)gameTime.ElapsedGameTime.TotalSeconds;

      switch (State)
      {
        case 0:
          // At 4 per second, growing and shrinking each take about a quarter of a second.
          Scale += time * 4.0f;
          if (Scale > 1.0f)
          {
            Scale = 1.0f;
            State = 1;
          }
          break;

        case 2:
          Scale -= time * 4.0f;
          if (Scale < 0.0f)
          {
            Scale = 0.0f;
            State = -1;
            return true;
          }
          break;
      }

      float pulsedScale = Scale + Helper.Pulsate * 0.1f;

      Angle += time * 20.0f;
      if (Angle > 360.0f) Angle = 0.0f;

      worldMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(Angle)) * Matrix.CreateScale(pulsedScale);

      // The box starts 50 units low and rises into place as Scale goes from 0 to 1.
      if (State == 0)
        worldMatrix.Translation = position - new Vector3(0.0f, (1.0f - Scale) * 50.0f, 0.0f);
      else
        worldMatrix.Translation = position;

      return false;
    }

    public override bool OnPlayerOver(XObject player)
    {
      // The box stays if the capped amount is 0, because the player is already at 99.
      if (State == 1)
      {
        GunmanHuman gunman = player as GunmanHuman;

        if (Type == 0)
        {
          int amount = Amount;
          if (gunman.Ammo45 + amount > 99) amount = 99 - gunman.Ammo45;
          if (amount > 0)
          
          {
            gunman.Ammo45 += amount;
            GameHelper.AddWorldText2DItem(1, amount, position, gunman.Index);
            State = 2; // Die
          }
        }
        else if (Type == 1)
        {
          int amount = Amount;
          if (gunman.FAK + amount > 99) amount = 99 - gunman.FAK;

          if (amount > 0)
          {
            gunman.FAK += amount;
            GameHelper.AddWorldText2DItem(2, amount, position, gunman.Index);
            State = 2; // Die
          }
        }
      }

      return false;
    }
  }
  //---------------------------------------------------------------------------
}
