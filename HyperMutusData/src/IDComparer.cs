/*
 * Treats two PrimitiveItem-derived objects as equal when their IDs match. It hashes the ID, so
 * hashed collections and Distinct agree with Equals.
 */
using System.Collections.Generic;

namespace HyperMutus.Data
{
	/// <summary>
	/// IDをもとに同一性比較を行う汎用の比較子．Generics.Collectionでの比較で使用されます．
	/// </summary>
	/// <typeparam name="T">PrimitiveItemを継承したクラス</typeparam>
	public class IDComparer<T> : IEqualityComparer<T> where T : PrimitiveItem
	{
		public bool Equals(T x, T y)
		{
			return x.ID == y.ID;
		}

		public int GetHashCode(T obj)
		{
			return obj.ID.GetHashCode();
		}
	}
}
