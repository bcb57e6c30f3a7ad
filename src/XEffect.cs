/*
 * Wraps a loaded Effect with typed access to its texture, shadow map, material colour, directional
 * light and matrix parameters, caching each parameter handle by name in the constructor. Diffuse,
 * emissive and ambient colours and alpha are kept in fields and sent to the shader in OnApply
 * through EffectHelper.SetMaterialColor, only after a setter marks them changed. SetDefaultParams
 * binds the shadow map and lights, and SetTechnique picks the shadow-creation, shadowed or plain
 * technique by number and loads the matrices. XDualTextureEffect adds a second texture parameter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    public abstract class XEffect : Effect
    {
        private Vector3 diffuseColor = Vector3.One;
        private Vector3 emissiveColor = Vector3.Zero;
        private Vector3 ambientLightColor = Vector3.Zero;
        private float alpha = 1f;

        /// <summary>
        /// Starts true so the first Apply uploads the material colour. The colour setters set it
        /// again whenever a value changes.
        /// </summary>
        private bool recomputeMaterialColor = true;

        private EffectParameter textureParam;
        private EffectParameter shadowMapTextureParam;
        private EffectParameter diffuseColorParam;
        private EffectParameter emissiveColorParam;
        private EffectParameter dirLightDirectionParam;
        private EffectParameter dirLightColorParam;

        private EffectParameter worldParam;
        private EffectParameter worldViewProjParam;
        private EffectParameter lightViewProjParam;

        public Vector3 DiffuseColor
        {
            get { return this.diffuseColor; }
            set
            {
                this.diffuseColor = value;
                this.recomputeMaterialColor = true;
            }
        }

        public Vector3 EmissiveColor
        {
            get { return this.emissiveColor; }
            set
            {
                this.emissiveColor = value;
                this.recomputeMaterialColor = true;
            }
        }

        public Vector3 AmbientLightColor
        {
            get { return this.ambientLightColor; }
            set
            {
                this.ambientLightColor = value;
                this.recomputeMaterialColor = true;
            }
        }

        public Vector3 DirLightDirection
        {
            // Light direction and colour go straight to the effect parameters and do not use the
            // material recompute flag.
            get { return dirLightDirectionParam.GetValueVector3(); }
            set { dirLightDirectionParam.SetValue(value); }
        }

        public Vector3 DirLightColor
        {
            get { return dirLightColorParam.GetValueVector3(); }
            set { dirLightColorParam.SetValue(value); }
        }

        public float Alpha
        {
            get { return this.alpha; }
            set
            {
                this.alpha = value;
                this.recomputeMaterialColor = true;
            }
        }

        public Texture2D Texture
        {
            get { return this.textureParam.GetValueTexture2D(); }
            set { this.textureParam.SetValue(value); }
        }

        public Texture2D ShadowMapTexture
        {
            get { return this.shadowMapTextureParam.GetValueTexture2D(); }
            set { this.shadowMapTextureParam.SetValue(value); }
        }

        public XEffect(Effect effect)
            : base(effect)
        {
            this.CacheEffectParameters();
        }

        private void CacheEffectParameters()
        {
            // These names must match the parameter names in the compiled effect.
            this.textureParam = this.Parameters["Texture"];
            this.shadowMapTextureParam = this.Parameters["ShadowMapTexture"];
            this.diffuseColorParam = this.Parameters["DiffuseColor"];
            this.emissiveColorParam = this.Parameters["EmissiveColor"];
            this.dirLightDirectionParam = this.Parameters["DirLightDirection"];
            this.dirLightColorParam = this.Parameters["DirLightColor"];

            this.worldParam = this.Parameters["World"];
            this.worldViewProjParam = this.Parameters["WorldViewProj"];
            this.lightViewProjParam = this.Parameters["LightViewProj"];
        }

        public void SetDefaultParams()
        {
            ShadowsManager shadowsManager = GameApp.Instance.ShadowsManager;

            this.ShadowMapTexture = shadowsManager.SMTexture;
            // Writes the field rather than the property, so this call alone does not mark the
            // material colour for recomputation.
            this.ambientLightColor = EffectHelper.SetLights(this.dirLightDirectionParam, this.dirLightColorParam);
        }

        public void SetDefaultParams(Texture2D texture, Vector3 diffuseColor)
        {
            // A null texture is replaced by the shared NullTexture, so the Texture parameter
            // always receives a texture.
            if (texture == null)
            {
                this.Texture = GameApp.Instance.Res.NullTexture;
            }
            else
            {
                this.Texture = texture;
            }

            // The property setter marks the material dirty before lights and the shadow map are
            // set.
            this.DiffuseColor = diffuseColor;

            this.SetDefaultParams();
        }

        /// <summary>
        /// World times view-projection gives worldViewProj. Technique 0 renders into the shadow map
        /// and needs only the world matrices. Technique 1 also needs the light's view-projection
        /// and the shadow map. Technique 2 draws without shadows. Any other number leaves the
        /// technique and parameters unchanged.
        /// </summary>
        public void SetTechnique(ref Matrix world, ref Matrix viewProj, int technique)        
        {
            ShadowsManager shadowsManager = GameApp.Instance.ShadowsManager;

            Matrix worldViewProj;
            Matrix.Multiply(ref world, ref viewProj, out worldViewProj);

            switch (technique)
            {
                case 0:
                    this.CurrentTechnique = this.Techniques["CreateShadow"];
                    worldParam.SetValue(world);
                    worldViewProjParam.SetValue(worldViewProj);
                    break;
                case 1:
                    this.CurrentTechnique = this.Techniques["RenderSceneS"];
                    worldParam.SetValue(world);
                    worldViewProjParam.SetValue(worldViewProj);
                    // Read from ShadowsManager on every call, so it follows the current light
                    // matrix.
                    lightViewProjParam.SetValue(shadowsManager.LightViewProjection);
                    this.ShadowMapTexture = shadowsManager.SMTexture;
                    break;
                case 2:
                    this.CurrentTechnique = this.Techniques["RenderScene"];
                    worldParam.SetValue(world);
                    worldViewProjParam.SetValue(worldViewProj);
                    break;
            }
        }

        /// <summary>
        /// Called when a pass is applied, so the combined material colour is recomputed at most
        /// once per change rather than once per draw.
        /// </summary>
        protected override void OnApply()
        {
            if (this.recomputeMaterialColor)
            {
                EffectHelper.SetMaterialColor(this.alpha, ref this.diffuseColor, ref this.emissiveColor, ref this.ambientLightColor, this.diffuseColorParam, this.emissiveColorParam);
                this.recomputeMaterialColor = false;
            }
        }
    }

    public class XDualTextureEffect : XEffect
    {
        private EffectParameter texture2Param;

        public Texture2D Texture2
        {
            get { return this.texture2Param.GetValueTexture2D(); }
            set { this.texture2Param.SetValue(value); }
        }

        public XDualTextureEffect(Effect effect) : base(effect)
        {
            // Needs a parameter named Texture2 in the effect, in addition to those cached by the
            // base class.
            this.texture2Param = this.Parameters["Texture2"];
        }
    }
}
