/*
 * Shows recent chat lines as stacked boxes, each with an icon, a colored player name and wrapped
 * colored text. EnqueueMessage splits incoming text into lines. EnqueueMessageLine loads each icon
 * path once, appends an element to a linked list and registers a mover whose end callback removes
 * that element after messageLifeFrame frames. OnDraw renders only the newest few elements, laid
 * out from headPosition.
 */
using umw;

namespace thrts.Game {
	using Vector2D = umw.Vector2D;
	using CenterPosition = umw.CenterPosition;
	using AlphaBlend = umw.AlphaBlend;
	using RectF = umw.RectF;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Holds one chat line: its icon and its name and text as colored segments. OnDraw falls back
	/// to textOnly when Icon is null.
	/// </summary>
	class ChatLogMessageElement {
		public ColorTextLine PlayerName { get; private set; }
		public ColorTextLine Text { get; private set; }
		public umw.Texture Icon { get; private set; }
		public ChatLogMessageElement( umw.Texture icon, ColorTextLine playerName, ColorTextLine colorTextLine ) {
			this.Icon = icon;
			this.PlayerName = playerName;
			this.Text = colorTextLine;
		}
	}

	/// <summary>チャットログ表示用クラス</summary>
	class ChatLogMessageManager : Actor2D {
		readonly int messageLifeFrame;
		readonly LinkedList<ChatLogMessageElement> logmessageAndPositionQueue;
		readonly Font font;
		readonly int marginUpper;
		readonly int margin;
		readonly Size textureSize;
		readonly Size chatSizePerMan;
		readonly Vector2D headPosition;
		/// <summary>
		/// Keyed by icon path, so each path is loaded only once.
		/// </summary>
		readonly Dictionary<string, umw.Texture> iconCash;
		umw.Texture textOnly;
		public ChatLogMessageManager( Font font ) {
			messageLifeFrame = 150;
			logmessageAndPositionQueue = new LinkedList<ChatLogMessageElement>();
			this.font = font;
			textOnly = Utls.LoadTextureDDSorPNG( "System/UI/TextOnly" );
			marginUpper = 5;
			margin = 8;
			textureSize = new Size( 50, 50 );
			chatSizePerMan = new Size( 350, 50 );
			headPosition = new Vector2D();
			iconCash = new Dictionary<string, umw.Texture>();
		}
		/// <summary>メッセージを登録するメソッド</summary>
		public void EnqueueMessage( string iconPath, string playerName, umw.Color playerNameColor, string text, umw.Color textColor ) {
			// Empty lines, including those from consecutive or trailing newlines, are dropped.
			// Each remaining line becomes its own entry with the same name, so "a\n\nb" yields two
			// entries.
			text.Split( new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries ).ForEach( line => {
				this.EnqueueMessageLine( iconPath, new ColorTextLine( new ColorText( playerName, new Color( playerNameColor.R, playerNameColor.G, playerNameColor.B, playerNameColor.A ) ) ), new ColorTextLine( new ColorText( line, new Color( textColor.R, textColor.G, textColor.B, textColor.A ) ) ) );
			} );
		}
		private void EnqueueMessageLine( string iconPath, ColorTextLine playerName, ColorTextLine colorTextLine ) {
			if ( !iconCash.ContainsKey( iconPath ) ) {
				iconCash.Add( iconPath, Utls.LoadTextureDDSorPNG( iconPath ) );
			}
			var msgpair = new LinkedListNode<ChatLogMessageElement>( new ChatLogMessageElement( iconCash[ iconPath ], playerName, colorTextLine ) );
			logmessageAndPositionQueue.AddLast( msgpair );
			/// アクションするやつ
			this.AddMover( ( _, __, ___ ) => true, 0, messageLifeFrame, _ => {
				logmessageAndPositionQueue.Remove( msgpair );
			} );
		}
		/// <summary>描画</summary>
		public override void OnDraw() {
			base.OnDraw();
			const float space = 5;
			if ( this.logmessageAndPositionQueue.Any() ) {
				var maxmsg = logmessageAndPositionQueue.AsEnumerable();
				// A width of 1280 shows the newest four entries and any other width the newest
				// three. For example, six entries at 1280 skip two, and the remaining four get row
				// indexes 0 to 3.
				if ( Core.DisplaySize.X == 1280 ) {
					maxmsg = maxmsg.Skip( System.Math.Max( logmessageAndPositionQueue.Count - 4, 0 ) );
				} else {
					maxmsg = maxmsg.Skip( System.Math.Max( logmessageAndPositionQueue.Count - 3, 0 ) );
				}
				// Row index i puts each box at y = marginUpper + i * (50 + space), so row 2 starts
				// at 5 + 110 = 115.
				maxmsg.Select( ( v, i ) => System.Tuple.Create( v, i ) ).ForEach( messageInfo => {
					//背景描画
					this.DrawRectangle( headPosition + new Vector2D( margin, marginUpper + messageInfo.Item2 * ( chatSizePerMan.Height + space ) ), new Vector2D( 0.0f, 0.0f ), CenterPosition.LeftTop,
						0.0f, new Vector2D( 1.0f, 1.0f ), new RectF( 0, 0, chatSizePerMan.Width, chatSizePerMan.Height ),
						null, new umw.Color( 0.0f, 0.0f, 0.0f, 0.5f ), AlphaBlend.Alpha, this.DrawingPriority );
					//アイコン描画
					var icon = messageInfo.Item1.Icon ?? textOnly;
					// The icon is scaled down only when both sides exceed 50x50; for example, a
					// 100x200 icon is drawn at (0.5, 0.25). A null or zero-sized icon uses a 50x50
					// source rectangle.
					this.DrawRectangle( headPosition + new Vector2D( margin, marginUpper + messageInfo.Item2 * ( chatSizePerMan.Height + space ) + chatSizePerMan.Height / 2 ), Vector2D.Zero, CenterPosition.Left,
						0.0f, icon != null && icon.Size.X > textureSize.Width && icon.Size.Y > textureSize.Height ? new Vector2D( ( float )textureSize.Width / icon.Size.X, ( float )textureSize.Height / icon.Size.Y ) : new Vector2D( 1.0f, 1.0f ), icon != null && icon.Size.X != 0 && icon.Size.Y != 0 ? new RectF( 0, 0, icon.Size.X, icon.Size.Y ) : new RectF( 0, 0, textureSize.Width, textureSize.Height ),
						icon, umw.Color.White, AlphaBlend.Alpha, this.DrawingPriority );
					// The name starts at 8 + 50 + 8 = 66, and each colored segment advances by its
					// measured width.
					var pos = margin + textureSize.Width + margin;
					//名前描画
					messageInfo.Item1.PlayerName.ForEach( name => {
						this.DrawText( headPosition + new Vector2D( pos, marginUpper + messageInfo.Item2 * ( chatSizePerMan.Height + space ) ), new Vector2D(), CenterPosition.LeftTop, name.Text, font.FontSize, new umw.Color( name.Color.R, name.Color.G, name.Color.B, name.Color.A ), font, this.DrawingPriority );
						pos += font.GetTextLength( name.Text );
					} );

					// Body text starts one margin further right, at 74, and one font height below
					// the row top.
					var stringPosition = margin + textureSize.Width + margin + margin;
					var drawingPosition = stringPosition;
					var drawingPositionY = marginUpper + messageInfo.Item2 * ( chatSizePerMan.Height + space ) + font.FontSize;
					messageInfo.Item1.Text.ForEach( text => {
						var color = new umw.Color( text.Color.R, text.Color.G, text.Color.B, text.Color.A );
						foreach ( var word in text.Text ) {
							var str = word.ToString();
							var strLength = font.GetTextLength( str );
							//描画位置の次に描画する文字列を描画すると枠外にはみ出る場合
							if ( chatSizePerMan.Width < ( drawingPosition + strLength + margin ) ) {
								drawingPosition = stringPosition;
								drawingPositionY += font.FontSize;
							}
							//１行では表示しきれない場合
							if ( marginUpper + ( messageInfo.Item2 + 1 ) * ( chatSizePerMan.Height + space ) < drawingPositionY + font.FontSize ) { break; }
							this.DrawText( headPosition + new Vector2D( drawingPosition, drawingPositionY ), new Vector2D(), CenterPosition.LeftTop, str, font.FontSize, color, font, this.DrawingPriority );
							drawingPosition += strLength;
						}
					} );
				} );
			}
		}
	}
}
