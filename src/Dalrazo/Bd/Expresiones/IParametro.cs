/*
 * Combines IExpresion and IDireccionable with a parameter's position, name and Direccion flags,
 * plus three boolean direction queries.
 */
namespace Dalrazo.Bd.Expresiones
{
	internal interface IParametro : IExpresion, IDireccionable
	{
		int Posicion
		{
			get;
		}

		string Nombre
		{
			get;
		}

		Direccion Direccion
		{
			get;
		}

		bool DeEntrada
		{
			get;
		}

		bool DeSalida
		{
			get;
		}

		bool DeEntradaSalida
		{
			get;
		}
	}
}
