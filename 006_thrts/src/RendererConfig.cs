/*
 * Builds a fresh Scene3DShaderFlags value from the graphics section of the shared Config each time
 * it is called.
 */
using Setting_ReaderWriter;
using umw;

namespace thrts
{
    public class RendererConfig
    {

        /// <summary>
        /// 設定からシェーダーフラグ作る
        /// </summary>
        public static Scene3DShaderFlags GetShaderFlag()
        {
            Scene3DShaderFlags shaderFlag = new Scene3DShaderFlags();
            shaderFlag.IsNormalMapEnable = Config.Instance.ConfigRoot.BasicSetting.GraphicSetting.UseNormalMap;
            shaderFlag.IsSpecularEnable = Config.Instance.ConfigRoot.BasicSetting.GraphicSetting.UseSpecura;
            shaderFlag.IsHDREnable = Config.Instance.ConfigRoot.BasicSetting.GraphicSetting.UseHDR;
            // Glare bloom has no setting of its own and simply follows HDR.
            shaderFlag.IsGrareBloomEnable = shaderFlag.IsHDREnable; //hdr許可しとけばOKヽ('ӿ' )ﾉ
            shaderFlag.TerrainMistQuality = 1;
            shaderFlag.ShadowQuality = Config.Instance.ConfigRoot.BasicSetting.GraphicSetting.ShadowQuality;
            // Only on or off is taken from SSAOQuality: any value above zero enables it.
            shaderFlag.IsSSAOEnable = Config.Instance.ConfigRoot.BasicSetting.GraphicSetting.SSAOQuality > 0 ? true : false;
            // This replaces the 1 assigned above, so FogOfWarQuality decides the final mist
            // quality.
            shaderFlag.TerrainMistQuality = Config.Instance.ConfigRoot.BasicSetting.GraphicSetting.FogOfWarQuality;

            // fast モードとやらを立てるならココ
            shaderFlag.FastestRendering = Config.Instance.ConfigRoot.BasicSetting.GraphicSetting.FastestRendering;

            return shaderFlag;
        }
    }
}
