/*
 * Builds trees of statements that write IL for methods under construction. The static Sentencia
 * class is a set of factory methods. Each node class writes its own opcodes into an ILGenerator
 * when Generar is called, and nested statements write theirs in tree order. Luego chains
 * statements into sequences, which is how bodies, try blocks and catch blocks are put together.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Bd.Expresiones;
namespace Dalrazo.Bd.Sentencias
{
	internal static class Sentencia
	{
		public static ISentencia Asignacion(IAsignable p_asignable, IExpresion p_valor) {
			return new Asignacion(p_asignable, p_valor);
		}
		public static Catch Catch(Excepcion p_excepcion, ISentencia p_cuerpo) {
			return new Catch(p_excepcion, p_cuerpo);
		}
		/// <summary>
		/// Creates the exception variable first and hands it to the body builder, so the catch body
		/// can refer to the caught exception.
		/// </summary>
		public static Catch Catch<TExcepcion>(Func<Excepcion, ISentencia> p_cuerpo) {
			var excepcion = new Excepcion(typeof(TExcepcion));
			return new Catch(excepcion, p_cuerpo(excepcion));
		}
		public static ConvertirValorBd<T> ConvertirValorBd<T>(IExpresion p_valor, MethodInfo p_metodo)
			where T : struct {
			return new ConvertirValorBd<T>(p_valor, p_metodo);
		}
		public static Si Si(IExpresion p_condicion, ISentencia p_entonces) {
			return new Si(p_condicion, p_entonces, null);
		}
		public static Si Si(IExpresion p_condicion, ISentencia p_entonces, ISentencia p_sino) {
			return new Si(p_condicion, p_entonces, p_sino);
		}
		public static ISentencia Llamada(string p_nombre, Type p_tipo, params IExpresion[] p_parametros) {
			return new Llamada(null, p_nombre, p_tipo, p_parametros);
		}
		public static ISentencia Llamada(IExpresion p_receptor, string p_nombre, Type p_tipo, params IExpresion[] p_parametros) {
			return new Llamada(p_receptor, p_nombre, p_tipo, p_parametros);
		}
		public static ISentencia Nop() {
			return new Nop();
		}
		public static Rethrow Rethrow() {
			return new Rethrow();
		}
		public static Return Return() {
			return new Return(null);
		}
		public static Return Return(IExpresion p_valor) {
			return new Return(p_valor);
		}
		/// <summary>
		/// Builds a pair node; chaining A.Luego(B).Luego(C) gives nested pairs that write A, then
		/// B, then C.
		/// </summary>
		public static ISentencia Luego(this ISentencia p_primera, ISentencia p_segunda) {
			return new Secuencia(p_primera, p_segunda);
		}
		public static ISentencia Luego(this ISentencia p_primera, IEnumerable<ISentencia> p_continuacion) {
			// DefaultIfEmpty on an empty sequence yields just p_primera, so the fold always has at
			// least one item. For A with [B, C] the result is A.Luego(B).Luego(C); with an empty
			// continuation it is A alone.
			return Enumerable.Empty<ISentencia>()
				.DefaultIfEmpty(p_primera)
				.Concat(p_continuacion)
				.Aggregate((a, b) => a.Luego(b));
		}
		/// <summary>
		/// The second statement is only built when the condition is true, so its factory is never
		/// invoked otherwise.
		/// </summary>
		public static ISentencia LuegoSi(this ISentencia p_primera, bool p_condicion, Func<ISentencia> p_segunda) {
			if (p_condicion)
				return new Secuencia(p_primera, p_segunda.Invoke());
			else
				return p_primera;
		}
		public static Throw Throw(Type p_excepcion) {
			return new Throw(p_excepcion);
		}
		public static Try Try(ISentencia p_cuerpo) {
			return new Try(p_cuerpo);
		}
		/// <summary>
		/// The catch blocks are chained after the body into a single statement. Each catch then
		/// writes BeginCatchBlock only after the protected code has been written.
		/// </summary>
		public static Try Try(ISentencia p_cuerpo, params Catch[] p_bloquesCatch) {
			return new Try(p_cuerpo.Luego(p_bloquesCatch));
		}
	}
	/// <summary>
	/// One catch clause. BeginCatchBlock requires the generator to already be inside an exception
	/// block, so this must follow a try body.
	/// </summary>
	internal class Catch
		:ISentencia
	{
		private Excepcion excepcion;
		private ISentencia cuerpo;
		public Catch(Excepcion p_excepcion, ISentencia p_cuerpo) {
			this.excepcion = p_excepcion;
			this.cuerpo = p_cuerpo;
		}
		public void Generar(ILGenerator p_codigo) {
			p_codigo.BeginCatchBlock(this.excepcion.Tipo);
			// Runs right after BeginCatchBlock, while the caught exception object is on the
			// evaluation stack at catch entry, and before the body.
			this.excepcion.Inicializar(p_codigo);
			this.cuerpo.Generar(p_codigo);
		}
	}
	/// <summary>
	/// Expects a database value already on the stack and leaves a T? in its place: an empty T? for
	/// DBNull.Value, otherwise the converted value wrapped in a T?.
	/// </summary>
	internal class ConvertirValorBd<T>
		:ISentencia
		where T : struct {
		private IExpresion valor;
		private MethodInfo metodo;
		public ConvertirValorBd(IExpresion p_valor, MethodInfo p_metodo) {
			this.valor = p_valor;
			this.metodo = p_metodo;
		}

		public void Generar(ILGenerator p_codigo) {
			var nulo = p_codigo.DefineLabel();
			var fin = p_codigo.DefineLabel();
			// The value is duplicated so one copy is consumed by the DBNull comparison and the
			// other stays for the conversion.
			p_codigo.Emit(OpCodes.Dup);
			p_codigo.Emit(OpCodes.Ldsfld, typeof(DBNull).GetField("Value"));
			p_codigo.Emit(OpCodes.Ceq);
			// Ceq compares references against the DBNull.Value singleton. When they differ the
			// branch jumps to the label called nulo, which is the conversion path; when they are
			// equal, execution falls through to the empty-value path.
			p_codigo.Emit(OpCodes.Brfalse_S, nulo);
			// Drops the leftover DBNull copy, then loads a default-initialized T?, which has
			// HasValue false.
			p_codigo.Emit(OpCodes.Pop);
			var valorNulable = p_codigo.DeclareLocal(typeof(T?));
			p_codigo.Emit(OpCodes.Ldloca, valorNulable);
			p_codigo.Emit(OpCodes.Initobj, typeof(T?));
			p_codigo.Emit(OpCodes.Ldloc, valorNulable);
			p_codigo.Emit(OpCodes.Br_S, fin);
			p_codigo.MarkLabel(nulo);
			// The conversion method consumes the remaining copy of the value and must return a T
			// for the Nullable constructor that follows.
			p_codigo.Emit(OpCodes.Call, this.metodo);
			// Conversión a variable tipo Nullable<T>.
			p_codigo.Emit(OpCodes.Newobj, typeof(Nullable<>).MakeGenericType(typeof(T)).GetConstructor(new[] { typeof(T) }));
			p_codigo.MarkLabel(fin);
		}
	}
	internal class Si
		:ISentencia
	{
		private IExpresion condicion;
		private ISentencia entonces;
		private ISentencia sino;
		public Si(IExpresion p_condicion, ISentencia p_entonces, ISentencia p_sino) {
			this.condicion = p_condicion;
			this.entonces = p_entonces;
			this.sino = p_sino;
		}

		/// <summary>
		/// The condition must leave a value that Brfalse can test; false, zero or null skips the
		/// then branch.
		/// </summary>
		public void Generar(ILGenerator p_codigo) {
			if (this.sino == null) {
				var fin = p_codigo.DefineLabel();
				this.condicion.Obtener(p_codigo);
				p_codigo.Emit(OpCodes.Brfalse, fin);
				this.entonces.Generar(p_codigo);
				p_codigo.MarkLabel(fin);
			} else {
				var sino = p_codigo.DefineLabel();
				var fin = p_codigo.DefineLabel();
				this.condicion.Obtener(p_codigo);
				p_codigo.Emit(OpCodes.Brfalse, sino);
				this.entonces.Generar(p_codigo);
				// Jumps over the else branch once the then branch finishes.
				p_codigo.Emit(OpCodes.Br, fin);
				p_codigo.MarkLabel(sino);
				this.sino.Generar(p_codigo);
				p_codigo.MarkLabel(fin);
			}
		}
	}
}
