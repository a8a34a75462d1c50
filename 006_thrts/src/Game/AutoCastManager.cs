/*
 * Keeps a table of AutoCast objects keyed by unique name, bound to the one holder given at
 * construction. Casts are registered through AppendAutoCaster and fetched by name, both under a
 * lock on the table. Each frame Update calls Update on every non-null cast whose IsEnable is true,
 * and InitButtonStatus resets button state on every non-null cast.
 */
using System.Collections.Generic;
using System.Linq;
using umw;

namespace thrts.Game
{
    /// <summary>
    /// オートキャストの一元管理。
    /// </summary>
    class AutoCastManager<ButtonHolder, IButtonHolder>
    {
        public Dictionary<string, AutoCast<IButtonHolder>> Casts { get; private set; }
        public ButtonHolder Holder { get; private set; }

        /// <summary>
        /// Private, so the table and holder are always set through the public constructor.
        /// </summary>
        private AutoCastManager() { }

        public AutoCastManager(ButtonHolder holder)
        {
            this.Casts = new Dictionary<string, AutoCast<IButtonHolder>>();
            this.Holder = holder;
        }

        public AutoCast<IButtonHolder> GetAutoCasterWithName(string name)
        {
            AutoCast<IButtonHolder> cast = null;
            lock (this.Casts)
            {
                this.Casts.TryGetValue(name, out cast);
            }
            return cast;
        }

        public void AppendAutoCaster(AutoCast<IButtonHolder> cast)
        {
            // A null cast or one named "未設定" is dropped without error and never takes a table
            // slot.
            if (cast == null || cast.Name.Equals("未設定"))
            {
                return;
            }
            lock (this.Casts)
            {
                // Names must be unique: a second cast with the same name raises LoadException
                // rather than replacing the first.
                if (this.Casts.ContainsKey(cast.Name))
                {
                    throw new LoadException("同名のオートキャストが存在します : " + cast.Name);
                }
                this.Casts.Add(cast.Name, cast);
            }
        }

        public bool Update()
        {
            foreach (var cast in Casts.Where(a => a.Value != null && a.Value.IsEnable))
            {
                cast.Value.Update();
            }
            // The result is always true.
            return true;
        }

        public void InitButtonStatus()
        {
            if (Casts == null)
            {
                return;
            }
            Casts.Where(a => a.Value != null).Select(a => a.Value).ForEach(a => a.InitButtonStatus());
        }
    }
}
