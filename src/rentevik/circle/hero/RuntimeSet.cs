/*
 * ScriptableObject lists that components register themselves into at runtime. Add skips items
 * already present and Remove ignores absent ones, so an item never appears twice.
 */
using System.Collections.Generic;
using UnityEngine;

namespace rentevik.circle.hero {

	[CreateAssetMenu]
	public class DecalSet : RuntimeSet<Decal> { }
	[CreateAssetMenu]
	public class UnitSet : RuntimeSet<Unit> { }

	public abstract class RuntimeSet<T> : ScriptableObject
	{
		public List<T> items = new List<T>();

		public void Add (T thing)
		{
			if(!items.Contains(thing))
				items.Add(thing);
		}

		public void Remove (T thing)
		{
			if(items.Contains(thing))
				items.Remove(thing);
		}
	}
}
