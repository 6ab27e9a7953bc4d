using System;
using System.Collections;
using System.Collections.Generic;

namespace Dalrazo.Linq2
{
	/// <summary>
	/// Operaciones de consulta sobre secuencias que usa la biblioteca;
	/// cada una delega en System.Linq.Enumerable.
	/// </summary>
	internal static class Enumerable
	{
		public static IEnumerable<T> Empty<T>() {
			return System.Linq.Enumerable.Empty<T>();
		}
		public static IEnumerable<T> DefaultIfEmpty<T>(this IEnumerable<T> p_origen, T p_valor) {
			return System.Linq.Enumerable.DefaultIfEmpty(p_origen, p_valor);
		}
		public static IEnumerable<T> Concat<T>(this IEnumerable<T> p_primera, IEnumerable<T> p_segunda) {
			return System.Linq.Enumerable.Concat(p_primera, p_segunda);
		}
		public static T Aggregate<T>(this IEnumerable<T> p_origen, Func<T, T, T> p_funcion) {
			return System.Linq.Enumerable.Aggregate(p_origen, p_funcion);
		}
		public static IEnumerable<TResultado> Select<T, TResultado>(this IEnumerable<T> p_origen, Func<T, TResultado> p_selector) {
			return System.Linq.Enumerable.Select(p_origen, p_selector);
		}
		public static IEnumerable<TResultado> Select<T, TResultado>(this IEnumerable<T> p_origen, Func<T, int, TResultado> p_selector) {
			return System.Linq.Enumerable.Select(p_origen, p_selector);
		}
		public static IEnumerable<TResultado> SelectMany<T, TResultado>(this IEnumerable<T> p_origen, Func<T, IEnumerable<TResultado>> p_selector) {
			return System.Linq.Enumerable.SelectMany(p_origen, p_selector);
		}
		public static IEnumerable<T> Skip<T>(this IEnumerable<T> p_origen, int p_cantidad) {
			return System.Linq.Enumerable.Skip(p_origen, p_cantidad);
		}
		public static T[] ToArray<T>(this IEnumerable<T> p_origen) {
			return System.Linq.Enumerable.ToArray(p_origen);
		}
		public static IEnumerable<T> Where<T>(this IEnumerable<T> p_origen, Func<T, bool> p_condicion) {
			return System.Linq.Enumerable.Where(p_origen, p_condicion);
		}
		public static bool Any<T>(this IEnumerable<T> p_origen) {
			return System.Linq.Enumerable.Any(p_origen);
		}
		public static int Count<T>(this IEnumerable<T> p_origen) {
			return System.Linq.Enumerable.Count(p_origen);
		}
		public static IEnumerable<T> Cast<T>(this IEnumerable p_origen) {
			return System.Linq.Enumerable.Cast<T>(p_origen);
		}
		public static IEnumerable<T> OfType<T>(this IEnumerable p_origen) {
			return System.Linq.Enumerable.OfType<T>(p_origen);
		}
		public static T FirstOrDefault<T>(this IEnumerable<T> p_origen, Func<T, bool> p_condicion) {
			return System.Linq.Enumerable.FirstOrDefault(p_origen, p_condicion);
		}
		public static T SingleOrDefault<T>(this IEnumerable<T> p_origen) {
			return System.Linq.Enumerable.SingleOrDefault(p_origen);
		}
	}
}
