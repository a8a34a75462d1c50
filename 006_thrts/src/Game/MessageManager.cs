/*
 * Routes game text to one message actor per faction, and each actor keeps a timed list of lines
 * and draws it only while that faction is the current player. The constructor stores the world and
 * factions, but Load must run before AddMessage or Notice because it creates the actor array and
 * the shared font. AddMessage chooses recipients from show: 0 means the sender's own actor, 1
 * means every actor, 2 means actors on the sender's team and 3 means actors on other teams. Each
 * actor counts its lines down every update and drops them when their time runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using thrts.Extention;
using umw;

namespace thrts.Game
{
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    using Color = umw.Color;
    using AlphaBlend = umw.AlphaBlend;
    using RectF = umw.RectF;
    /// <summary>
    /// 文字を表示します。
    /// </summary>
    public class MessageManager
    {
        /// <summary>
        /// 文字表示の上限
        /// </summary>
        public const int MAXLINE = 16;

        /// <summary>
        /// Filled in Load with one actor per faction, where array index i belongs to the faction
        /// whose Index is i.
        /// </summary>
        FacMessageActor[] facmessage;

        /// <summary>
        /// Used for the team tests in show 2 and 3 and for the range check in the color-picking
        /// overload.
        /// </summary>
        Faction[] fac;

        umw.Font Font;

        World world;

        #region メソッド

        /// <summary>
        /// Uses the faction's own color when its Index falls inside fac, and white otherwise; for
        /// example, Index -1 gets white.
        /// </summary>
        internal void AddMessage(IFaction faction, string str, int show, bool isChat = false, string originalMessage = null)
        {
            int number = faction.Index;

            if (0 <= number && number < fac.Length)
            {
                AddMessage(faction, str, show, world.Factions_[number].Color, isChat, originalMessage);
            }
            else
            {
                AddMessage(faction, str, show, Color.White, isChat, originalMessage);
            }
        }

        internal void AddMessage(IFaction faction, string str, int show, Color color, bool isChat, string originalMessage)
        {
            int number = faction.Index;

            // The chat sound is tested before the range check, so an out-of-range index can still
            // play the sound while the message is dropped.
            if (show == 0)
            {
                if (isChat && world.UIScene.CurrentPlayerID == number)
                {
                    world.InternalSoundEffect["Chat"].Play(false);
                }

                if (0 <= number && number < facmessage.Length)
                {
                    facmessage[number].AddMessage(str, color, isChat);
                }
                return;
            }

            if (show == 1)
            {
                // The sound plays at most once per call, because only one index can equal
                // CurrentPlayerID.
                for (int factionIndex = 0; factionIndex < facmessage.Length; factionIndex++)
                {
                    if (isChat && world.UIScene.CurrentPlayerID == factionIndex)
                    {
                        world.InternalSoundEffect["Chat"].Play(false);
                    }

                    facmessage[factionIndex].AddMessage(str, color, isChat);
                }

                return;
            }

            // world.IsSameTeam alone decides who receives the message.
            if (show == 2)
            {
                for (int factionIndex = 0; factionIndex < facmessage.Length; factionIndex++)
                {

                    if (!world.IsSameTeam(faction, fac[factionIndex]))
                    {
                        continue;
                    }

                    if (isChat && world.UIScene.CurrentPlayerID == factionIndex)
                    {
                        world.InternalSoundEffect["Chat"].Play(false);
                    }

                    facmessage[factionIndex].AddMessage(str, color, isChat);
                }

                return;
            }

            // This is the inverse of show 2, and any other show value delivers nothing.
            if (show == 3)
            {
                for (int factionIndex = 0; factionIndex < facmessage.Length; factionIndex++)
                {
                    if (world.IsSameTeam(faction, fac[factionIndex]))
                    {
                        continue;
                    }

                    if (isChat && world.UIScene.CurrentPlayerID == factionIndex)
                    {
                        world.InternalSoundEffect["Chat"].Play(false);
                    }

                    facmessage[factionIndex].AddMessage(str, color, isChat);
                }
            }
        }

        /// <summary>
        /// Overwrites the faction's single notice line, so a newer notice replaces an older one,
        /// and shows it for 7 * FPS updates; at 60 FPS that is 420 updates.
        /// </summary>
        internal void Notice(int unum, string str)
        {
            facmessage[unum].NoticeMessage.str = str;
            facmessage[unum].NoticeMessage.time = 7 * (int)Core.FPS;
        }

        internal void Update()
        {
        }

        #endregion

        /// <summary>
        /// Top-left corner of every actor's message block, shared by all factions.
        /// </summary>
        public Point2D MessagePosition = new Point2D(8, 40);

        internal MessageManager(World w, Faction[] f)
        {
            world = w;
            fac = f;
        }

        /// <summary>
        /// Creates one font that all actors share, then creates FactionCount actors and registers
        /// each with the UI scene.
        /// </summary>
        internal void Load(UIScene ui)
        {
            var lmax = world.FactionCount;

            Font = GraphicsManager.CreateFont("System/Font/Font.sff");

            facmessage = new FacMessageActor[lmax];
            for (int i = 0; i < lmax; i++)
            {
                facmessage[i] = new FacMessageActor(this);
                facmessage[i].Font = Font;
                facmessage[i].number = i;
                facmessage[i].world = world;
                ui.AddActor(facmessage[i]);
            }
        }
    }

    public class FacMessageActor : Actor2D
    {
        MessageManager manager;

        internal World world;

        /// <summary>
        /// Insertion order is also the drawing order, from top to bottom.
        /// </summary>
        internal LinkedList<Message> m_message = new LinkedList<Message>();

        internal Font Font;

        bool clear = true;

        internal Message NoticeMessage = new Message(string.Empty, 0, Color.White);
        /// <summary>
        /// The constructor sets all four entries to the same translucent dark grey, and they are
        /// passed to DrawRectangle for the background.
        /// </summary>
        Color[] backColors = new Color[4];

        /// <summary>
        /// Faction index; OnDraw returns early unless this equals the current player.
        /// </summary>
        public int number;

        public FacMessageActor(MessageManager manager)
        {
            this.manager = manager;
            for (int i = 0; i < 4; i++)
            {
                backColors[i] = new Color(0.2F, 0.2F, 0.2F, 0.7F);
            }
        }

        internal void AddMessage(string str, Color color, bool isChat)
        {
            // When the list is full (MAXLINE, 16 lines), the line with the least remaining time is
            // removed, so the count never goes above 16. The comparison is strict, so on a tie the
            // earliest such line is removed.
            if (m_message.Count >= MessageManager.MAXLINE)
            {
                var node = m_message.First;
                var mintime = node.Value.time;

                for (var last = m_message.First; last != null; last = last.Next)
                {
                    if (mintime > last.Value.time)
                    {
                        node = last;
                        mintime = last.Value.time;
                    }
                }

                m_message.Remove(node);
            }

            // Chat lines last 20 seconds' worth of updates and other lines last 8.
            if (isChat)
            {
                m_message.AddLast(new Message(str, 20 * (int)Core.FPS, color));
            }
            else
            {
                m_message.AddLast(new Message(str, 8 * (int)Core.FPS, color));
            }
        }

        /// <summary>
        /// メッセージの時間のカウントティし、
        /// 表示時間がゼロになったら削除する。
        /// </summary>
        public override void OnUpdate()
        {
            // The next node is saved before a removal so the walk can go on. A line that reaches 0
            // stays in the list until the following update.
            LinkedListNode<Message> last = m_message.First;

            while (last != null)
            {
                if (last.Value.time > 0)
                {
                    last.Value.time--;
                    last = last.Next;
                }
                else
                {
                    LinkedListNode<Message> node = last.Next;
                    m_message.Remove(last);
                    last = node;
                }
            }
            // The notice timer keeps decreasing below zero, but it is drawn only while positive.
            NoticeMessage.time--;
        }

        /// <summary>
        /// メッセージを表示します。
        /// </summary>
        public override void OnDraw()
        {
            if (number != world.UIScene.CurrentPlayerID)
            {
                return;
            }

            int x = manager.MessagePosition.X;
            int y = manager.MessagePosition.Y;

            var BlankSpace = 2;

            var last_x = 0;
            var strcount = 0;

            // The first pass sizes the background from the widest live line and the number of live
            // lines.
            foreach (Message mes in m_message)
            {
                if (mes.time <= 0)
                {
                    continue;
                }

                last_x = Math.Max(last_x, Font.GetTextLength(mes.str));
                strcount++;
            }

            // For example, with the widest text 100, 3 lines and FontSize 16: height = 2+100+2 =
            // 104 and width = 2 + 18*3 + 2 = 58. They go into the RectF size in that order.
            var height = BlankSpace + last_x + BlankSpace;

            var width = BlankSpace + (Font.FontSize + BlankSpace) * strcount + BlankSpace;

            if (strcount > 0)
            {
                // The rectangle starts BlankSpace up and to the left of the text so the padding
                // surrounds it.
                base.DrawRectangle(new Vector2D((float)(x - BlankSpace), (float)(y - BlankSpace)), Vector2D.Zero, CenterPosition.TopLeft, 0f, new Vector2D(1f, 1f), new RectF(0f, 0f, height, width), null, backColors, AlphaBlend.Alpha, DrawingPriority);

                foreach (Message mes in m_message)
                {
                    if (mes.time <= 0)
                    {
                        continue;
                    }
                    // The message color's alpha is replaced with 1, and the text is drawn one
                    // priority above the background.
                    base.DrawText(new Vector2D(x, y), new Vector2D(0f, 0f), CenterPosition.TopLeft, mes.str, Font.FontSize, new Color(mes.Color.R, mes.Color.G, mes.Color.B, 1f), Font, DrawingPriority + 1);
                    y += Font.FontSize + BlankSpace;
                }
            }

            if (NoticeMessage.time > 0)
            {
                // The notice is drawn in yellow at a fixed screen point that does not depend on
                // MessagePosition.
                base.DrawText(new Vector2D(290f, 380f), new Vector2D(0f, 0f), CenterPosition.TopLeft, NoticeMessage.str, Font.FontSize, new Color(1F, 1F, 0F, 1F), Font, DrawingPriority);
            }
        }

        public class Message
        {
            public Color Color;

            public string str = string.Empty;

            /// <summary>
            /// Remaining lifetime in update ticks, counted down by OnUpdate.
            /// </summary>
            public int time;

            public Message(string s, int t, Color color)
            {
                str = s;
                time = t;
                Color = color;
            }
        }
    }
}
