/*
 * Represents one argument of the generated method by its argument index, as an expression that can
 * be read, assigned and addressed. For a ref or out type, Tipo holds the element type and
 * porReferencia is set, so reads and writes go through Ldobj and Stobj on the pointer held in the
 * argument. Plain arguments use Ldarg and Starg.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Dalrazo.Bd.Expresiones
{
	/// <summary>
	/// Parámetro del método que se genera. Los parámetros por referencia
	/// se leen y escriben a través de su referencia.
	/// </summary>
	internal class Parametro
		: IParametro, IAsignable, IDecorable
	{
		private ParameterInfo info;
		private bool porReferencia;

		public int Posicion
		{
			get;
			private set;
		}

		public string Nombre
		{
			get;
			private set;
		}

		public Type Tipo
		{
			get;
			private set;
		}

		public Direccion Direccion
		{
			get;
			private set;
		}

		public bool DeEntrada
		{
			// Direccion is a flag set: a ref parameter carries both Entrada and Salida, so
			// DeEntrada and DeSalida are both true.
			get { return (this.Direccion & Direccion.Entrada) != 0; }
		}

		public bool DeSalida
		{
			get { return (this.Direccion & Direccion.Salida) != 0; }
		}

		public bool DeEntradaSalida
		{
			get { return this.DeEntrada && this.DeSalida; }
		}

		public Parametro(int p_posicion, string p_nombre, Type p_tipo, Direccion p_direccion)
		{
			this.Posicion = p_posicion;
			this.Nombre = p_nombre;
			this.porReferencia = p_tipo.IsByRef;
			// For example, ref int has ParameterType int&, so Tipo becomes int.
			this.Tipo = this.porReferencia ? p_tipo.GetElementType() : p_tipo;
			this.Direccion = p_direccion;
		}

		/// <summary>
		/// IsOut is tested first because out parameters are also ByRef; this maps out to Salida,
		/// ref to Entrada|Salida and everything else to Entrada.
		/// </summary>
		public Parametro(ParameterInfo p_info, int p_posicion)
			: this(p_posicion, p_info.Name, p_info.ParameterType, p_info.IsOut ? Direccion.Salida : p_info.ParameterType.IsByRef ? Direccion.Entrada | Direccion.Salida : Direccion.Entrada)
		{
			this.info = p_info;
		}

		public T ObtenerAtributo<T>()
		{
			// Parameters built from position and name have no ParameterInfo, so they report
			// default(T).
			if (this.info == null)
				return default(T);
			return new FachadaICustomAttributeProvider(this.info).ObtenerAtributo<T>();
		}

		public void Obtener(ILGenerator p_codigo)
		{
			// The position is emitted as a short, so it must fit that range.
			p_codigo.Emit(OpCodes.Ldarg, (short)this.Posicion);
			if (this.porReferencia)
				p_codigo.Emit(OpCodes.Ldobj, this.Tipo);
		}

		public void ObtenerDireccion(ILGenerator p_codigo)
		{
			// A by-ref argument already holds an address, so Ldarg is enough; otherwise Ldarga
			// takes the address of the argument slot.
			p_codigo.Emit(this.porReferencia ? OpCodes.Ldarg : OpCodes.Ldarga, (short)this.Posicion);
		}

		public void Establecer(IExpresion p_valor, ILGenerator p_codigo)
		{
			if (this.porReferencia) {
				// Stobj pops the value and then the address, so the pointer is loaded before the
				// value.
				p_codigo.Emit(OpCodes.Ldarg, (short)this.Posicion);
				p_valor.Obtener(p_codigo);
				p_codigo.Emit(OpCodes.Stobj, this.Tipo);
			} else {
				p_valor.Obtener(p_codigo);
				p_codigo.Emit(OpCodes.Starg, (short)this.Posicion);
			}
		}
	}
}
