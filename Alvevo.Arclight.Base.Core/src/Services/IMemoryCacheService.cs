/*
 * Declares a string-keyed object cache with typed get and set, where UpdateMemoryFromDb takes a
 * Func that produces the value.
 */
using System;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface IMemoryCacheService
	{
		void Clear();
		bool ContainsKey(string key);
		void Remove(string key);
		/// <summary>
		/// Returns defaultValue under the key's type T when the caller supplies one.
		/// </summary>
		T GetObject<T>(string key, T defaultValue);
		void SetObject<T>(string key, T obj);
		T UpdateMemoryFromDb<T>(string key, T defaultValue, Func<T> func);
	}
}
