/*
 * Caches faction textures, general textures and static sounds, each in its own dictionary keyed by
 * the path passed to the load call. Each Get method looks an entry up by that same key.
 */
using System;
using System.Collections.Generic;
using umw;

namespace thrts.GameCommon
{
    public class ResourceContainer
    {
        Dictionary<string, Texture> factionTextures = new Dictionary<string, Texture>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, umw.StaticSound> soundEffects = new Dictionary<string, umw.StaticSound>();

        public ResourceContainer()
        {
            
        }

        /// <summary>
        /// A path already cached returns true without reloading. Otherwise the path is tried as
        /// given, then with ".dds", then with ".png", so "red" tries "red", "red.dds" and
        /// "red.png". On total failure nothing is cached, so a later call retries.
        /// </summary>
        public bool LoadFactionTexture(string path)
        {
            try
            {
                if (factionTextures.ContainsKey(path))
                {
                    return true;
                }

                Texture tex = null;
                tex = GraphicsManager.CreateTexture(path);
                if (tex == null)
                {
                    tex = GraphicsManager.CreateTexture(path + ".dds");
                }
                if (tex == null)
                {
                    tex = GraphicsManager.CreateTexture(path + ".png");
                }
                if (tex == null)
                {
                    return false;
                }
                factionTextures.Add(path, tex);
            }
            catch (NullReferenceException e)
            {
                var c1 = GraphicsManager.GetCachedTextureNoFileNamesCount();
                Collector.Clear();
                var c2 = GraphicsManager.GetCachedTextureNoFileNamesCount();
                throw new NullReferenceException("Count" + c1.ToString() + "," + c2.ToString(), e);
            }
            return true;
        }

        /// <summary>
        /// Returns null for a path that was never loaded successfully.
        /// </summary>
        public Texture GetFactionTexture(string path)
        {
            Texture tex = null;
            if (factionTextures.TryGetValue(path, out tex))
            {
                return tex;
            }
            return null;
        }


        /// <summary>
        /// Uses the same lookup order as LoadFactionTexture but without the exception wrapping.
        /// </summary>
        public bool LoadTexture(string path)
        {
            if (textures.ContainsKey(path))
            {
                return true;
            }
            

            Texture tex = null;
            tex = GraphicsManager.CreateTexture(path);
            if (tex == null)
            {
                tex = GraphicsManager.CreateTexture(path + ".dds");            
            }
            if (tex == null)
            {
                tex = GraphicsManager.CreateTexture(path + ".png");
            }
            if (tex == null)
            {
                return false;
            }
            textures.Add(path, tex);
            return true;
        }

        public Texture GetTexture(string path)
        {
            // Throws KeyNotFoundException for an unloaded path, unlike GetFactionTexture.
            return textures[path];
        }


        /// <summary>
        /// count and volume only take effect on the first successful load of a path; later calls
        /// keep the existing sound.
        /// </summary>
        public bool LoadSoundEffect(string path, int count, float volume)
        {
            if (soundEffects.ContainsKey(path))
            {
                return true;
            }

            StaticSound sound = SoundManager.CreateStaticSound(path, count, volume, false);
            if (sound == null)
            {
                return false;
            }
            soundEffects.Add(path,sound);
            return true;
        }

        public StaticSound GetSouneEffect(string path)
        {
            // Throws KeyNotFoundException if the path was never loaded.
            return soundEffects[path];
        }


    }
}
