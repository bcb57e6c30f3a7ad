/*
 * Shows the high-score table as a popup screen over whatever lies beneath it. LoadContent fetches
 * textures and renders a small 3D portrait of every recorded player into one 512x512 render
 * target, laid out as a 4x4 grid of 128-pixel cells. It then centres the single close button near
 * the dialog's bottom edge. Draw paints the dialog and eight rows, copying each player's cell from
 * that target or drawing a placeholder row where no score exists. A select or cancel press closes
 * the screen, UnloadContent releases the target, and Draw rebuilds the portraits if the device
 * loses them.
 */
using System;
using System.Collections.Generic;
using XnaGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text;
using Microsoft.Xna.Framework.Input;

namespace XnaGame
{
  class Scores : Screen
  {
    Texture2D background;
    Texture2D playerImage;
    /// <summary>
    /// Portrait atlas: the cell for score i starts at column i - (i / 4) * 4 and row i / 4, so
    /// index 5 covers pixels (128,128) to (256,256); it is created by MakePlayersPic and disposed
    /// in UnloadContent.
    /// </summary>
    RenderTarget2D playersPic;
    List<MenuInfo> menuInfo;
    SpriteFont font;

    public Scores()
    {
      // Marked as a popup, and the 0.2 s transitions are half the 400 ms default set in Screen.
      IsPopup = true;
      TransitionOnTime = TimeSpan.FromSeconds(0.2);
      TransitionOffTime = TimeSpan.FromSeconds(0.2);

      menuInfo = new List<MenuInfo>(1);
      font = GameApp.Instance.Res.FontInfo;

      // The only entry is the close button with Cancel as its action; its position stays zero
      // until LoadContent, because it depends on the background height.
      menuInfo.Add(new MenuInfo(Strings.MessageBoxClose, MenuInfo.Cancel, Vector2.Zero));
    }
    public override void LoadContent()
    {
      background = AppInstance.Res.DlgScores;
      playerImage = AppInstance.Res.Player;
      // Portraits are rendered here, before the first Draw, because Draw only copies cells from
      // the finished target.
      MakePlayersPic();

      Vector2 center;
      Viewport viewport = GameApp.Instance.GraphicsDevice.Viewport;
      center = new Vector2(viewport.Width / 2, GameApp.Instance.GraphicsDevice.Viewport.Height / 2);

      // Example: a 1280x720 viewport, a background 512 high and LineSpacing 20 give a button
      // centre y of 360 + 256 - 32 - 10 = 574, so the button sits 32 px plus half a text line
      // above the dialog's bottom edge.
      MenuInfo.CenterPositions(menuInfo, center.X, center.Y + background.Height / 2 - 32 - font.LineSpacing / 2);
    }
    public override void UnloadContent()
    {
      background = null;
      playerImage = null;

      // Dispose releases the GPU surface, and the null makes the next MakePlayersPic allocate a
      // fresh target.
      playersPic.Dispose();

      playersPic = null;


    }
    public override void HandleInput(GameTime gameTime, InputManager input)
    {
      PlayerIndex p;
      // Select and cancel both close the dialog with the cancel sound, since Close is the only
      // menu item.
      if (input.IsMenuSelect(ControllingPlayer, out p) || input.IsMenuCancel(ControllingPlayer, out p))
      {
        PlaySound(Sound.Cancel);
        Close();
      }
    }
    //======================================================================
    #region DRAW
    private void MakePlayersPic()
    {
      GraphicsDevice device = GameApp.Instance.GraphicsDevice;
      // The target is allocated only when missing, so a redraw after content loss reuses the
      // existing one.
      if (playersPic == null)
      {
        playersPic = new RenderTarget2D(device, 512, 512, false, SurfaceFormat.Color, DepthFormat.Depth16);
      }

      List<ScoreData> highScores = GameApp.Instance.GData.HiScores;
      int count = highScores.Count;
      // With no scores the target is left untouched, and Draw then uses DrawEmpty for every row,
      // so no cell is read.
      if (count == 0)
      {
        return; // nemame zadne zaznamy
      }

      device.SetRenderTarget(playersPic);
      // The transparent clear lets the area around each model show the dialog beneath it.
      device.Clear(Color.Transparent);

      // A new GameTime carries zero elapsed time, and that is what EndUpdate receives for each
      // portrait.
      GameTime gametimePict = new GameTime();
      Resources res = GameApp.Instance.Res;

      for (int i = 0; i < highScores.Count; i++)
      {
        // Each score renders into its own viewport: i = 6 gives row 1 and column 2, so the
        // viewport starts at (256,128), the same rectangle DrawPlayer later uses as its source.
        int row = i / 4;          // radek = i / 4
        int col = i - row * 4;    // sloupec = i - radek * 4
        Viewport vp = new Viewport(col * 128, row * 128, 128, 128);
        device.Viewport = vp;

        PlayerData player = highScores[i].Player;
        if (player == null)
        {
          // A null player leaves its cell transparent, and DrawPlayer also returns early for such
          // entries.
          continue;
        }

        GunmanModel drawPlayer = new GunmanModel(i, res.PlayerModels[player.Gender],
                                          res.GenderAnimationData[player.Gender]);
        drawPlayer.Initialize(player, res.Guns, res.Hats);
        drawPlayer.CreateBonesScale(player.Height, player.Bulk);
        drawPlayer.SetPositionYaw(Vector3.Zero, 200f);
        drawPlayer.EndUpdate(gametimePict);
        // h is the Y of bone 3 after bone scaling, so the camera follows the scaled figure's
        // height; the camera sits 118 units in front of the model and 10 units above its target
        // point, looking slightly down.
        float h = (drawPlayer.AnimationManager.WorldTransforms[3] * drawPlayer.BoneScale[3]).Translation.Y;
        Vector3 cameraPosition = drawPlayer.Position + new Vector3(0f, h - 18f, 118f);
        Vector3 target = drawPlayer.Position + new Vector3(0f, h - 28f, 0f);
        CameraBase camera = new CameraBase(cameraPosition, target, Vector3.Up, 1f, 10000f, 1f);

        // Depth testing relies on the Depth16 buffer created with the target, and alpha blending
        // keeps the cleared background transparent.
        device.BlendState = BlendState.AlphaBlend;
        device.DepthStencilState = DepthStencilState.Default;

        drawPlayer.Draw(ref camera.FrustumMatrix, 2, 1f);
      }
      // The back buffer must be restored before Draw's sprite batch samples the portraits.
      device.SetRenderTarget(null);
    }

    private void DrawEmpty(SpriteBatch spriteBatch, Vector2 position, int index)
    {
      // Placeholder row with the same layout as DrawPlayer: '-' values and the generic player icon
      // at half opacity.
      Color color = Const.DarkBrown * TransitionAlpha;
      StringBuilder text = ScreenManager.Text;

      DrawText.Shadowed(spriteBatch, font, text.Format("#{0}.", index + 1), position + new Vector2(0, 40), color);

      // The icon is drawn twice, first offset by 2 px in the shadow colour, to give a drop shadow;
      // DrawPlayer uses the same 42/40 offsets.
      spriteBatch.Draw(playerImage, new Rectangle((int)position.X + 42, (int)position.Y + 2, 56, 56), null, Const.ShadowColor * TransitionAlpha);
      spriteBatch.Draw(playerImage, new Rectangle((int)position.X + 40, (int)position.Y, 56, 56), null, Color.White * TransitionAlpha * 0.5f);

      float scale = 0.8f;
      DrawText.Shadowed(spriteBatch, font, text.Format(Strings.StatsScore, "-"), position + new Vector2(120, 17), color, scale);
      DrawText.Shadowed(spriteBatch, font, text.Format(Strings.StatsTime, "-"), position + new Vector2(120, 34), color, scale);
      // The third line is built in two parts joined by " / ", matching the kills and hits line of
      // DrawPlayer.
      text.Format(Strings.StatsKills, "-");
      text.Append(" / ");
      text.InsertString(Strings.StatsHits, "-", "-");
      DrawText.Shadowed(spriteBatch, font, text, position + new Vector2(120, 51), color, scale);
    }
    private void DrawPlayer(SpriteBatch spriteBatch, Vector2 position, int index)
    {
      // index must be below HiScores.Count, which Draw checks before calling.
      PlayerData player = AppInstance.GData.HiScores[index].Player;
      if (player == null)
      {
        return; // nemame stats
      }
      Color color = Const.DarkBrown * TransitionAlpha;
      StringBuilder text = ScreenManager.Text;

      DrawText.Shadowed(spriteBatch, font, text.Format("#{0}.", index + 1), position + new Vector2(0, 40), color);

      int row = index / 4;          // radek = index / 4
      int col = index - row * 4;    // sloupec = index - radek * 4
      Rectangle bounds = new Rectangle(col * 128, row * 128, 128, 128);

      // bounds picks this player's 128x128 cell (index 5 gives (128,128)) and scales it down to
      // 56x56, with a shadow pass first as in DrawEmpty.
      spriteBatch.Draw(playersPic, new Rectangle((int)position.X + 42, (int)position.Y + 2, 56, 56), bounds, Const.ShadowColor * TransitionAlpha);
      spriteBatch.Draw(playersPic, new Rectangle((int)position.X + 40, (int)position.Y, 56, 56), bounds, Color.White * TransitionAlpha);

      float scale = 0.8f;
      text.Copy(Strings.StatsScoreNF);
      text.AppendInt(player.Score, 6);

      DrawText.Shadowed(spriteBatch, font, text, position + new Vector2(120, 17), color, scale);
      // Afterwards text still holds the time line, and it is measured next to place the difficulty
      // label after it; the measurement is at full size but the text is drawn at 0.8, so the 0.9
      // factor leaves a gap of a tenth of the width.
      DrawText.Shadowed(spriteBatch, font, text.Format(Strings.StatsTime, player.Stats.Time), position + new Vector2(120, 34), color, scale);
      // diff
      int x = (int)(font.MeasureString(text).X * 0.9f);
      int diff = AppInstance.GData.HiScores[index].Difficulty;
      // 0 and 1 have their own labels, and every other value, including negative ones, shows the
      // third label.
      if (diff == 0)
      {
        text.Copy(Strings.NewGameDifficulty0);
      }
      else if (diff == 1)
      {
        text.Copy(Strings.NewGameDifficulty1);
      }
      else
      {
        text.Copy(Strings.NewGameDifficulty2);
      }
      DrawText.Shadowed(spriteBatch, font, text, position + new Vector2(120 + x, 34), color, scale);

      int shots = player.Stats.Shots, hits = player.Stats.Hits;
      int percentage = 0;
      // Guards against division by zero; integer division truncates, so 7 hits from 20 shots gives
      // 700 / 20 = 35, and 2 from 3 gives 66.
      if (shots > 0)
      {
        percentage = (hits * 100) / shots;
      }
      text.Format(Strings.StatsKills, player.Stats.Kills);
      text.Append(" / ");
      text.InsertInt(Strings.StatsHits, hits, percentage);

      DrawText.Shadowed(spriteBatch, font, text, position + new Vector2(120, 51), color, scale);

      // Entries recorded as killed get a red marker 280 px to the right on the score line.
      if (AppInstance.GData.HiScores[index].Killed)
      {
        DrawText.Shadowed(spriteBatch, font, Strings.HiScoresKilled, position + new Vector2(280, 17), Color.Red * TransitionAlpha, scale, 1);
      }
    }

    public override void Draw(GameTime gameTime)
    {
      // Render target content can be lost along with the device, so the portraits are redrawn
      // before they are sampled below.
      if (playersPic.IsContentLost)
      {
        MakePlayersPic();
      }

      GraphicsDevice device = ScreenManager.GraphicsDevice;
      SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

      // The half-strength fade dims the screens beneath the popup and follows the transition.
      ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 0.5f);

      Vector2 pos;
      Vector2 orig;
      Color color = Color.White * TransitionAlpha;
      Viewport vp = device.Viewport;

      pos = new Vector2(vp.Width / 2, device.Viewport.Height / 2);
      // Using half the texture size as the origin centres the dialog on the viewport.
      orig = new Vector2(background.Width / 2, background.Height / 2);
      color = Color.White * TransitionAlpha;

      spriteBatch.Begin();
      spriteBatch.Draw(background, pos, null, Color.White * TransitionAlpha, 0f, orig, 1f, SpriteEffects.None, 0f);

      // nakresli 8 nejlepsich
      Vector2 playerPos = new Vector2(pos.X - background.Width / 2 + 64, pos.Y - background.Height / 2 + 100);
      // Exactly eight rows, 58 px apart, starting 100 px below the dialog top and 64 px in from
      // its left edge; rows past the stored count use DrawEmpty, and scores after the eighth are
      // not shown.
      for (int i = 0; i < 8; i++)
      {
        if (i < AppInstance.GData.HiScores.Count)
        {
          DrawPlayer(spriteBatch, playerPos, i);
        }
        else
        {
          DrawEmpty(spriteBatch, playerPos, i);
        }

        playerPos.Y += 58;
      }

      for (int i = 0; i < menuInfo.Count; i++)
      {
        // Menu items draw inside the same Begin/End batch as the rows.
        menuInfo[i].Draw(this, gameTime);
      }

      spriteBatch.End();
    }
    #endregion
  }
}
