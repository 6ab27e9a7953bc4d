/*
 * Describes one .NET Type: its literal format, an ISentencia that initializes a database parameter
 * Variable, and IExpresion conversions between .NET and database values.
 */
using System;
using Dalrazo.Bd.Sentencias;
using Dalrazo.Bd.Expresiones;

namespace Dalrazo.Bd
{
	internal interface IDescriptorTipo
	{
		Type Tipo
		{
			get;
		}

		string FormatoLiteral
		{
			get;
		}

		ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable);

		IExpresion ComoValorNet(IExpresion p_valorBd);

		IExpresion ComoValorBd(IDireccionable p_valor);
	}
}
