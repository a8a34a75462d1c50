/*
 * Plays named sound effects from the world's parameter table, either unconditionally or only when
 * a map position is on screen and visible to the current player. An unknown name throws
 * NotFoundException in both overloads. An entry without a Sound is silently skipped.
 */
using System.Linq;
using umw;

namespace thrts.Game
{
    class SoundManager
        : ISoundManager
    {
        World world;
        public SoundManager(World world)
        {
            this.world = world;
        }

        public void PlaySoundEffect( string name , Vector3D pos )
        {
            SoundEffectParameterValue val = null;
            if (!world.SoundEffectParameters.TryGetValue(name, out val))
            {
                throw new NotFoundException("SoundEffect : {0} が見つかりません。", name);
            }

            float screenX;
            float screenY;
            Utl.MapPostoScreenPos(out screenX, out screenY, pos.X, pos.Y, 0);

            float x = screenX - world.UIScene.ViewStatus.ScreenPosition.X;
            float y = screenY - world.UIScene.ViewStatus.ScreenPosition.Y;
            // The position is converted to screen space and offset by the camera, so anything
            // outside the screen rectangle is dropped before the visibility check.
            if (x < 0 || x > ScreenConfiguration.ScreenWidth || y < 0 || y > ScreenConfiguration.ScreenHeight)
            {
                return; // 画面外ならスルー
            }

            // Tiles are 32 units wide, so X 100 falls in tile 3; both axes are then clamped to the
            // range 0 to Map_.Count - 1.
            int mapX = (int)(pos.X / 32f);
            int mapY = (int)(pos.Y / 32f);

            mapX = System.Math.Max(0, mapX);
            mapY = System.Math.Max(0, mapY);

            mapX = System.Math.Min(world.Map_.Count - 1, mapX);
            mapY = System.Math.Min(world.Map_.Count - 1, mapY);

            if (val.Sound != null && world.Map_.BeSeen(world.Factions_[world.UIScene.CurrentPlayerID], mapX, mapY))
            {
                val.Sound.Play(false);
            }
        }

        public void PlaySoundEffect(string name)
        {
            SoundEffectParameterValue val = null;
            if (!world.SoundEffectParameters.TryGetValue(name, out val))
            {
                throw new NotFoundException("SoundEffect : {0} が見つかりません。", name);
            }
            if (val.Sound != null)
            {
                val.Sound.Play(false);
            }
        }
    }
}
