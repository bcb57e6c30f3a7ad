/*
 * Drives a gunman from player input rather than from AI. Update turns it by the right thumbstick X
 * of the gamepad matching its index and starts the walk animation while Move is set. EndUpdate
 * then advances any reload and rebuilds the world matrix from Yaw plus YawAngle. It picks
 * moveVector from Strafe, advances the animation, places the model relative to SphereTree.Center
 * and rebuilds its box.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using XLibrary;

namespace XnaGame
{
    class GunmanModel : Gunman
    {
        public bool Move;

        public GunmanModel(int index, Model model, ModelAnimationData animationData)
            : base(index, model, animationData)
        {
        }

        public void Update(GameTime gameTime, InputManager input)
        {
            Turn(input.padState[this.index].ThumbSticks.Right.X, (float)gameTime.ElapsedGameTime.TotalSeconds);

            if (this.Move)
            {
                if (AnimationManager.LegsAnimation != BipedLegsAnimation.Walk)
                {
                    AnimationManager.Walk(1.0f);
                }                
            }
        }

        public void EndUpdate(GameTime gameTime)
        {
            if (this.loading)
            {
                this.UpdateLoading();
            }
            
            this.worldMatrix = Matrix.CreateRotationY(this.Yaw + YawAngle);
            // Strafe 0 moves forward, 1 moves right, and any other value moves left.
            if (this.Strafe == 0)
            {
                this.moveVector = this.worldMatrix.Forward;
            }
            else if (this.Strafe == 1)
            {
                this.moveVector = this.worldMatrix.Right;
            }
            else
            {
                this.moveVector = this.worldMatrix.Left;
            }

            this.AnimationManager.UpRot = this.YawAngle;
            this.AnimationManager.Update(gameTime.ElapsedGameTime);
            // Set after the rotation because CreateRotationY leaves a zero translation. The
            // position is stored relative to SphereTree.Center.
            this.worldMatrix.Translation = this.position - SphereTree.Center;
            this.CreateWsBox(10.0f, new Vector3(100.0f));
        }        
    }
}
