/*
 * Shows an in-battle overlay menu with one centered text button whose click queues a give-up
 * command for the viewing faction. The constructor stores the scene and draw priority and then
 * runs Init, which builds the button and works out its hit rectangle once. Each input call empties
 * the shared command buffer, fires any clicked button's action, and returns that same buffer. Draw
 * dims the whole screen and paints each button, highlighted while hovered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using thrts.Network;
using thrts.Extention;

namespace thrts.Game {
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    using Color = umw.Color;
    using AlphaBlend = umw.AlphaBlend;
    using RectF = umw.RectF;
    /// <summary>
    /// A clickable label: Rectangle is the hit area that the owning screen fills in from Position
    /// and the text size, and DrawFunction gets the button plus a hover flag.
    /// </summary>
    class TextButton {
        public Vector2D Position { get; set; }
        public RectF Rectangle { get; set; }
        public String Text { get; set; }

        public Action<TextButton, bool> DrawFunction { get; set; }

        public Action ClickedAction { get; set; }
    }

    class BattleMenueScreen : IMenueScreen {

        UIScene UIScene;
        int drawingPriority;

        List<NetworkCommandBase> commandBuffer;
        IEnumerable<TextButton> textButtonSequence;

        public Action OnMenueScreenCanseled { get; set; }

        public BattleMenueScreen(UIScene UIScene, int drawingPriority) {
            this.UIScene = UIScene;
            this.drawingPriority = drawingPriority;
            this.commandBuffer = new List<NetworkCommandBase>();
            Init();
        }

        void Init() {
            // The button sits at the screen centre; its click builds a GiveUpCommand from the
            // viewing faction's index cast to byte and queues it for the caller.
            textButtonSequence = new List<TextButton>() {
                new TextButton() {Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2), Text = "投了",
                    DrawFunction = (textButton, isMouseOver)=>  UIScene.DrawText(textButton.Position, Vector2D.Zero, CenterPosition.Middle, textButton.Text,UIScene.FontOutline14.FontSize, isMouseOver ? Color.Red : Color.White,UIScene.FontOutline14,drawingPriority) ,
                    ClickedAction = ()=> {var command = new GiveUpCommand((byte)UIScene.ViewStatus.Faction.Index);commandBuffer.Add(command);},
            },
            };

            // Centres each hit box on Position using UIFont width and height, e.g. a 28x14 label
            // at (640, 360) gets RectF(626, 353, 28, 14).
            textButtonSequence
                .Select(a=>Tuple.Create(a,new Size(UIScene.UIFont.GetTextLength(a.Text), UIScene.UIFont.FontSize)))
                .ForEach(a=> a.Item1.Rectangle = new RectF(a.Item1.Position.X - a.Item2.Width / 2, a.Item1.Position.Y - a.Item2.Height / 2,a.Item2.Width,a.Item2.Height));
        }



        /// <summary>
        /// The returned list is the same buffer instance on every call, so its contents only last
        /// until the next call clears it.
        /// </summary>
        public IEnumerable<NetworkCommandBase> ExecKeyboardAndMouseInputInMenueMode(MouseInfo mouseInfo, KeyboardInfo _) {
            commandBuffer.Clear();

            if (mouseInfo.RightState == MouseState.Released) {
                // Invoked without a null check, so the owner must assign this callback before
                // routing input here.
                OnMenueScreenCanseled();
            }

            // A button fires only when the left button is released over its rectangle, and Take(1)
            // limits each call to one action; a right release in the same call still cancels.
            textButtonSequence
                .Where(a => a.Rectangle.Contains(mouseInfo.MousePosition.X, mouseInfo.MousePosition.Y))
                .Where(__ => mouseInfo.LeftState == MouseState.Released)
                .Take(1)
                .ForEach(a => a.ClickedAction());

            return commandBuffer;
        }


        public void Draw() {
            var mouseInfo = UIScene.Cursor.MouseInfo;
            // Covers the full display with 50% transparent black at the menu's priority so the
            // buttons stand out.
            UIScene.DrawRectangle(Vector2D.Zero, Vector2D.Zero, CenterPosition.LowerLeft, 0f, new Vector2D(1f, 1f),
                new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y), null, new Color(0f, 0f, 0f, 0.5f), AlphaBlend.Opaque, drawingPriority);
            // Hover is read from the scene cursor here, not from the input handler's argument.
            textButtonSequence.ForEach(a => a.DrawFunction(a, a.Rectangle.Contains(mouseInfo.MousePosition.X, mouseInfo.MousePosition.Y)));
        }
    }
}
