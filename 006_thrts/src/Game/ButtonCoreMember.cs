/*
 * Holds one button's shared state: its parameter, position, size and hit test. When it is built
 * from a UserButtonParameterHolder, Visible and Progress read and write through that holder
 * instead of the local fields, so every button sharing one holder shares those values. When it is
 * built from a bare UserButtonParameter, the button keeps its own copies.
 */
using System;
using System.Collections.Generic;

using INT = System.Int32;
using BOOL = System.Boolean;
namespace thrts.Game {
	class ButtonCoreMember<ButtonHolder> {
		public UserButtonParameter<ButtonHolder> Parameter { get; private set; }

		/// <summary>
		/// 設定オブジェクトを参照する場合はこっち
		/// </summary>
		public UserButtonParameterHolder<ButtonHolder> ParameterHolder { get; private set; }


		/// <summary>
		/// 命令（処理済み）
		/// </summary>
		private Queue<Action<ButtonHolder>> orderQueue;

		public BOOL Wait { get; set; }

		/// <summary>
		/// ボタン左上部の位置
		/// </summary>
		public Point2D Position { get; set; }
		/// <summary>
		/// ボタンのサイズ
		/// </summary>
		public Size Size { get; private set; }

		private BOOL visible;
		public BOOL Visible {
			get {
				// Without a holder, the local field is used; the constructor sets it to true.
				if (ParameterHolder == null) return visible;
				return ParameterHolder.Visible;
			}
			set {
				if (ParameterHolder != null) { ParameterHolder.Visible = value; return; }
				visible = value;
			}
		}

		private Func<float> progress;
		/// <summary>
		/// The holder variant stores the delegate per ButtonHolder, while the local field keeps one
		/// delegate regardless of the holder argument.
		/// </summary>
		public void Progress(ButtonHolder holder,Func<float> value) {
			if (ParameterHolder != null) { ParameterHolder.SetProgress(holder, value); return; }
			progress = value;
		}
		public Func<float> Progress(ButtonHolder holder) {
			if (ParameterHolder == null) return progress;
			return ParameterHolder.GetProgress(holder);
		}

		/// <summary>
		/// Chains to the parameter constructor with parameterHolder.Current first, so Parameter,
		/// Position and Size come from the holder's current parameter at construction. Only after
		/// that is ParameterHolder set.
		/// </summary>
		public ButtonCoreMember(UserButtonParameterHolder<ButtonHolder> parameterHolder)
			: this(parameterHolder.Current) {
			this.ParameterHolder = parameterHolder;
		}

		public ButtonCoreMember(UserButtonParameter<ButtonHolder> parameter) {
			this.Parameter = parameter;
			this.visible = true;
			// orderQueue exists only for ButtonKind.Order buttons and stays null otherwise.
			if (parameter.Kind == ButtonKind.Order) this.orderQueue = new Queue<Action<ButtonHolder>>();
			this.Position = parameter.Point;
			this.Size = parameter.Size;
		}

		/// <summary>
		/// マウスがボタン上にあるかどうかを調べる
		/// </summary>
		/// <param name="cursorpos"></param>
		/// <returns></returns>
		public BOOL IsMouseOver(Point2D cursorpos) {
			// Bounds are half-open: with Position (10,20) and Size 30x40, X 10 to 39 and Y 20 to
			// 59 hit, while X 40 misses. As a result, adjacent buttons never both report a hit on
			// their shared edge.
			return (Position.X <= cursorpos.X && cursorpos.X < Position.X + Size.Width
				&& Position.Y <= cursorpos.Y && cursorpos.Y < Position.Y + Size.Height);
		}
	}
}
