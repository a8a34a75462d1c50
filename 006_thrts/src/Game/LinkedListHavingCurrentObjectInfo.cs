/*
 * LinkedList that also carries a settable Current node marking the next unprocessed object.
 */
using System.Collections.Generic;

namespace thrts.Game
{
	class LinkedListHavingCurrentObjectInfo<T> : LinkedList<T>
	{
		/// <summary>未処理オブジェクトの位置</summary>
		public LinkedListNode<T> Current
		{
			get;
			set;
		}
	}
}
