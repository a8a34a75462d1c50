/*
 * Loads a ground-click effect, an object-click effect and a click sound through the world's field
 * scene and the sound manager, then plays them on demand. Load must be enumerated first, because
 * the show methods read the fields it fills. Each show call starts a new effect instance,
 * registers it with the world's effect manager as uncontrolled, places it, and plays the shared
 * click sound.
 */
using System.Collections.Generic;
using umw;

namespace thrts.Game
{
  //モデルやフィールドクリックをしたときのエフェクトを表示するクラスです。
  internal class ClickAndSelectEffects
  {

    private umw.Effect clickGroundEffect;
    private umw.Effect clickObjectEffect;
    private umw.StaticSound clickSound;

    /// <summary>
    /// このエフェクトが属するワールドです。
    /// </summary>
    public World World { get; private set; }

    /// <summary>
    /// コンストラクタです
    /// </summary>
    /// <param name="world">実行されるワールドです。</param>
    public ClickAndSelectEffects(World world)
    {
      this.World = world;
    }

    /// <summary>
    /// Because this is an iterator, none of its body runs until the caller enumerates it; all
    /// loading finishes before its single yield of 0.
    /// </summary>
    public IEnumerable<object> Load()
    {
      World.FieldScene.LoadEffect("System/Effect/ClickPoint.efk");
      // Fetched by the same path it was loaded under just above.
      clickGroundEffect = World.FieldScene.GetEffect("System/Effect/ClickPoint.efk");

      World.FieldScene.LoadEffect("System/Effect/ClickObject.efk");
      clickObjectEffect = World.FieldScene.GetEffect("System/Effect/ClickObject.efk");

      clickSound = umw.SoundManager.CreateStaticSound("System/SoundEffect/ClickPosition.wav", 32, 1f, false);
      yield return 0;
    }



    /// <summary>
    /// 地面をクリックしたときのエフェクトを表示する関数です。
    /// </summary>
    /// <param name="pos">エフェクトを表示する位置です。</param>
    public void ShowClickGroundEffect(umw.Vector3D pos)
    {
      ShowClickGroundEffect(new Vector3D(pos.X, pos.Y, pos.Z));
    }

    /// <summary>
    /// 地面をクリックしたときのエフェクトを表示する関数です。
    /// </summary>
    /// <param name="pos">エフェクトを表示する位置です。</param>
    public void ShowClickGroundEffect(Vector3D pos)
    {
      var effect = World.FieldScene.PlayEffect(clickGroundEffect);
      World.EffectManager_.RegistUncontroledEffect(effect);
      // Scale stays at one; the position goes in as X, then Z plus one, then Y, so the second slot
      // receives the source's Z lifted by one unit.
      effect.SetSRT(1, 1, 1, 0, 0, 0, pos.X, pos.Z + 1, pos.Y);
      this.clickSound.Play(false);
    }

    /// <summary>
    /// オブジェクトをクリックしたときのエフェクトを表示する関数です。
    /// </summary>
    /// <param name="pos">エフェクトを表示する位置です。</param>
    /// <param name="size">サイズです。</param>
    public void ShowClickObjectEffect(umw.Vector3D pos, int size)
    {
      ShowClickObjectEffect(new Vector3D(pos.X, pos.Y, pos.Z), size);
    }

    /// <summary>
    /// オブジェクトをクリックしたときのエフェクトを表示する関数です。
    /// </summary>
    /// <param name="pos">エフェクトを表示する位置です。</param>
    /// <param name="size">サイズです。</param>
    public void ShowClickObjectEffect(Vector3D pos, int size)
    {
      var effect = World.FieldScene.PlayEffect(clickObjectEffect);
      World.EffectManager_.RegistUncontroledEffect(effect);
      // The size goes into all three scale slots, so a size of 2 gives a scale of (2, 2, 2); the
      // position slots follow the same X, Z+1, Y order as the ground effect.
      effect.SetSRT(size, size, size, 0, 0, 0, pos.X, pos.Z + 1, pos.Y);
      this.clickSound.Play(false);
    }
  }
}
