/*
 * Contract for finding resources on the field by predicate and for creating one from a parameter
 * name at grid coordinates.
 */
using System;
using System.Collections.Generic;

namespace thrts
{
	public interface IResourceManager
	{
		#region### IEnumerable<IResource> GetResources(Func<IResource,bool>) ###
		/// <para>フィールド上のすべてのリソースのうち、</para>
		/// <para>引数predicateに"合致"する IResource の列挙を返す。</para>
		/// <para>ゲーム内のすべてのリソースを順に調べ、</para>
		/// <para>引数predicateにそのリソースを渡した結果が true</para>
		/// <para>になる場合、リソースが"合致"すると判定する。</para>
		/// <returns>IResource型の列挙</returns>
		IEnumerable<IResource> GetResources(Func<IResource,bool> predicate);
		#endregion#####################

		/// <summary>
		/// Create takes integer grid coordinates, unlike IUnitManager.Create, which takes float
		/// positions.
		/// </summary>
		IResource Create(string parameter, int gridX, int gridY);
	}
}
