/*
 * Declares target-object type codes and the contract for a map resource with a size, HP reduction
 * and a drawing event.
 */
using System;

namespace thrts
{
	public enum TargetObjectType
	{
		None = 0,
		Water = 1,
		Cloth = 2,
		Clay = 3,
		Hero = 4,
		Structure = 5
	}

	public interface IResource : ITargetObject
	{
        IWorld World { get; }
		ResourceParameter Parameter { get; }
		int Size { get; }
		int ReduceHP(int value);

		int ResourceType { get; }

        IModel3D Object { get; }
        event Action Drawing;
	}
}
