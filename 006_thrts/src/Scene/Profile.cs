/*
 * A 2D scene with a heading text and a back button. Pressing the button adds a new Title scene and
 * then vanishes this scene. Both actors share one font created in the constructor.
 */
namespace thrts.Scene
{
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using umw;

    /// <summary>
    /// プロフィール
    /// </summary>
    class Profile : umw.Scene2D
    {
        /// <summary>
        /// Created once and shared by the heading and the button.
        /// </summary>
        private umw.Font developFont;
        public Profile() : base(false)
        {
            this.developFont = umw.GraphicsManager.CreateFont("System/Develop/Font.sff");

            {
                var a = new umw.Actor2DText();
                a.CenterPosition = umw.CenterPosition.UpperLeft;
                a.Font = this.developFont;
                a.Text = "プロフィール(工事中)";
                a.Position.X = 50;
                a.Position.Y = 50;
                this.AddActor(a);
            }

            {
                var a = new thrts.Actor.TextButtonActor();
                a.CenterPosition = umw.CenterPosition.UpperLeft;
                a.Font = this.developFont;
                a.Text = "戻る";
                a.Position.X = 50;
                a.Position.Y = 150;
                a.ColorOver = umw.Color.Red;
                // The Title scene is added before this scene vanishes, so a next scene is queued
                // before this one goes away.
                a.MouseDown += () =>
                {
                    umw.Core.AddScene(new Title());
                    this.BeVanished();
                };
                this.AddActor(a);
            }
        }
    }
}
