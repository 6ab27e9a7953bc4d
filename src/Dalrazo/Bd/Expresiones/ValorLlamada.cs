using System.Reflection;
using System.Reflection.Emit;

namespace Dalrazo.Bd.Expresiones
{
	/// <summary>
	/// Valor devuelto por la llamada a un método, de instancia si hay
	/// receptor o estático si no lo hay.
	/// </summary>
	internal class ValorLlamada
		: IExpresion
	{
		private IExpresion receptor;
		private IExpresion[] parametros;
		private MethodInfo metodo;

		public System.Type Tipo
		{
			get { return this.metodo.ReturnType; }
		}

		public ValorLlamada(IExpresion p_receptor, IExpresion[] p_parametros, MethodInfo p_metodo)
		{
			this.receptor = p_receptor;
			// A null list means a call with no arguments.
			this.parametros = p_parametros ?? new IExpresion[0];
			this.metodo = p_metodo;
		}

		public void Obtener(ILGenerator p_codigo)
		{
			if (this.receptor != null)
				this.receptor.Obtener(p_codigo);
			foreach (var parametro in this.parametros)
				parametro.Obtener(p_codigo);
			// Call is used for static methods. Callvirt is used for instance methods and also
			// fails on a null receiver. The receiver is pushed before the arguments.
			p_codigo.Emit(this.metodo.IsStatic ? OpCodes.Call : OpCodes.Callvirt, this.metodo);
		}
	}
}
