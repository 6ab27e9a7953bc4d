/*
 * Builds IExpresion objects that describe how to push a value onto the IL evaluation stack.
 * Nothing is emitted until a consumer calls Obtener with an ILGenerator, so an expression is built
 * first and emitted later. ValorCodigo wraps a lambda that emits opcodes. ValorPropiedad and
 * ValorCampo also implement IAsignable to store a value, and ValorCampo adds an address load.
 * Composite expressions push their operands first and then emit the opcode that consumes them.
 * Reflection lookups run when the expression is built, with each operand's Tipo as the signature.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Dalrazo.Bd.Expresiones
{
	/// <summary>
	/// Construcción de las expresiones con las que se genera el código
	/// de los métodos.
	/// </summary>
	internal static class Expresion
	{
		public static IExpresion Nulo
		{
			// Each access creates a new expression typed object that emits only Ldnull.
			get { return new ValorCodigo(typeof(object), p_codigo => p_codigo.Emit(OpCodes.Ldnull)); }
		}

		public static This This(Type p_tipo)
		{
			return new This(p_tipo);
		}

		public static IExpresion Entero(int p_valor)
		{
			return new ValorCodigo(typeof(int), p_codigo => p_codigo.Emit(OpCodes.Ldc_I4, p_valor));
		}

		public static IExpresion Texto(string p_valor)
		{
			return new ValorCodigo(typeof(string), p_codigo => p_codigo.Emit(OpCodes.Ldstr, p_valor));
		}

		public static ValorPropiedad Propiedad(IExpresion p_objeto, string p_nombre, Type p_tipo)
		{
			// The PropertyInfo is resolved once, here, by name on p_tipo; every later Obtener or
			// Establecer reuses it.
			return new ValorPropiedad(p_objeto, p_tipo.GetProperty(p_nombre));
		}

		public static ValorPropiedad Propiedad(string p_nombre, Type p_tipo)
		{
			// With a null object, ValorLlamada pushes no receptor, so the accessor must be static.
			return new ValorPropiedad(null, p_tipo.GetProperty(p_nombre));
		}

		public static IExpresion Llamada(string p_nombre, Type p_tipo, params IExpresion[] p_parametros)
		{
			return Llamada(null, p_nombre, p_tipo, p_parametros);
		}

		public static IExpresion Llamada(IExpresion p_receptor, string p_nombre, Type p_tipo, params IExpresion[] p_parametros)
		{
			// The overload is chosen from the declared Tipo of each argument expression, not from
			// run-time values, so the types of the IL operands decide which method is called.
			var metodo = p_tipo.GetMethod(p_nombre, p_parametros.Select(p_parametro => p_parametro.Tipo).ToArray());
			return new ValorLlamada(p_receptor, p_parametros, metodo);
		}

		public static ValorCampo Campo(IExpresion p_objeto, Campo p_campo)
		{
			return new ValorCampo(p_objeto, p_campo);
		}

		public static IExpresion Instancia(Type p_tipo, params IExpresion[] p_parametros)
		{
			// The constructor is matched from the arguments' Tipo, as in Llamada; the constructor
			// is looked up now, when the expression is built.
			var constructor = p_tipo.GetConstructor(p_parametros.Select(p_parametro => p_parametro.Tipo).ToArray());
			return new ValorCodigo(p_tipo, p_codigo => Construir(p_codigo, p_parametros, constructor));
		}

		public static IExpresion Instancia(Constructor p_constructor, params IExpresion[] p_parametros)
		{
			// The ConstructorBuilder of a type still being generated is used directly, since such
			// a type cannot be searched through reflection.
			return new ValorCodigo(p_constructor.Resultado, p_codigo => Construir(p_codigo, p_parametros, p_constructor.builder));
		}

		public static IExpresion Array<T>(params IExpresion[] p_elementos)
		{
			// The array reference stays on the stack throughout. For two elements: push 2, Newarr
			// gives [arr]; for each element Dup gives [arr, arr], then the index and the value are
			// pushed and Stelem consumes three, leaving [arr] again.
			return new ValorCodigo(typeof(T[]), p_codigo => {
				p_codigo.Emit(OpCodes.Ldc_I4, p_elementos.Length);
				p_codigo.Emit(OpCodes.Newarr, typeof(T));
				for (var i = 0; i < p_elementos.Length; i++) {
					p_codigo.Emit(OpCodes.Dup);
					p_codigo.Emit(OpCodes.Ldc_I4, i);
					p_elementos[i].Obtener(p_codigo);
					p_codigo.Emit(OpCodes.Stelem, typeof(T));
				}
			});
		}

		public static IExpresion ComoReferencia(IExpresion p_valor)
		{
			return new ValorBoxing(p_valor);
		}

		public static IExpresion ComoValorNet(IExpresion p_valorBd, IDescriptorTipo p_descriptor)
		{
			return p_descriptor.ComoValorNet(p_valorBd);
		}

		public static Parametro Parametro(ParameterInfo p_info)
		{
			return new Parametro(p_info, p_info.Position);
		}

		public static Parametro Parametro(ParameterInfo p_info, int p_posicion)
		{
			return new Parametro(p_info, p_posicion);
		}

		public static Parametro Parametro(int p_posicion, string p_nombre, Type p_tipo, Direccion p_direccion)
		{
			return new Parametro(p_posicion, p_nombre, p_tipo, p_direccion);
		}

		public static IExpresion Igual(IExpresion p_izquierda, IExpresion p_derecha)
		{
			// Ceq pops both values and pushes 1 if they are equal and 0 otherwise, which is why
			// the result is typed bool.
			return new ValorCodigo(typeof(bool), p_codigo => {
				p_izquierda.Obtener(p_codigo);
				p_derecha.Obtener(p_codigo);
				p_codigo.Emit(OpCodes.Ceq);
			});
		}

		public static IExpresion No(IExpresion p_valor)
		{
			// Negation as a comparison with zero: a value of 0 yields 1, and any nonzero value
			// such as 5 yields 0.
			return Igual(p_valor, Entero(0));
		}

		private static void Construir(ILGenerator p_codigo, IExpresion[] p_parametros, ConstructorInfo p_constructor)
		{
			// Arguments are pushed in declaration order before Newobj, which pops them and pushes
			// the new reference.
			foreach (var parametro in p_parametros)
				parametro.Obtener(p_codigo);
			p_codigo.Emit(OpCodes.Newobj, p_constructor);
		}
	}

	/// <summary>
	/// Expresión cuyo código genera una función.
	/// </summary>
	internal class ValorCodigo
		: IExpresion
	{
		/// <summary>
		/// Runs on every Obtener, so emitting the same ValorCodigo twice emits its code twice.
		/// </summary>
		private Action<ILGenerator> generar;

		public Type Tipo
		{
			get;
			private set;
		}

		public ValorCodigo(Type p_tipo, Action<ILGenerator> p_generar)
		{
			this.Tipo = p_tipo;
			this.generar = p_generar;
		}

		public void Obtener(ILGenerator p_codigo)
		{
			this.generar(p_codigo);
		}
	}

	/// <summary>
	/// Propiedad de un objeto, o estática si no hay objeto.
	/// </summary>
	internal class ValorPropiedad
		: IExpresion, IAsignable
	{
		private IExpresion objeto;
		private PropertyInfo propiedad;

		public Type Tipo
		{
			get { return this.propiedad.PropertyType; }
		}

		public ValorPropiedad(IExpresion p_objeto, PropertyInfo p_propiedad)
		{
			this.objeto = p_objeto;
			this.propiedad = p_propiedad;
		}

		public void Obtener(ILGenerator p_codigo)
		{
			// ValorLlamada chooses Call or Callvirt from the getter's IsStatic, and skips the
			// receptor when objeto is null.
			new ValorLlamada(this.objeto, null, this.propiedad.GetGetMethod()).Obtener(p_codigo);
		}

		public void Establecer(IExpresion p_valor, ILGenerator p_codigo)
		{
			// The value is the setter's single argument, so it is pushed after the receptor.
			new ValorLlamada(this.objeto, new[] { p_valor }, this.propiedad.GetSetMethod()).Obtener(p_codigo);
		}
	}

	/// <summary>
	/// Campo de un objeto de un tipo generado.
	/// </summary>
	internal class ValorCampo
		: IDireccionable, IAsignable
	{
		private IExpresion objeto;
		private Campo campo;

		public Type Tipo
		{
			get { return this.campo.Tipo; }
		}

		public ValorCampo(IExpresion p_objeto, Campo p_campo)
		{
			this.objeto = p_objeto;
			this.campo = p_campo;
		}

		public void Obtener(ILGenerator p_codigo)
		{
			// Ldfld needs the object reference on the stack, so objeto is emitted first.
			this.objeto.Obtener(p_codigo);
			p_codigo.Emit(OpCodes.Ldfld, this.campo.builder);
		}

		public void ObtenerDireccion(ILGenerator p_codigo)
		{
			this.objeto.Obtener(p_codigo);
			// Ldflda pushes the field's address instead of its value, so callers can work on a
			// value-type field in place.
			p_codigo.Emit(OpCodes.Ldflda, this.campo.builder);
		}

		public void Establecer(IExpresion p_valor, ILGenerator p_codigo)
		{
			// Stfld pops the value and then the object, so the pushes must follow this order.
			this.objeto.Obtener(p_codigo);
			p_valor.Obtener(p_codigo);
			p_codigo.Emit(OpCodes.Stfld, this.campo.builder);
		}
	}
}
