/*
 * Declares metadata attributes: one attaches a name string to delegates, the others attach length,
 * precision or scale limits to parameters and return values. The size-bearing attributes derive
 * from SizeAttribute, whose two constructors fill either StringLength or the precision and scale
 * pair, leaving the other at zero. DATEAttribute carries no data and serves only as a marker.
 */
using System;

namespace Dalrazo
{
  [AttributeUsage(AttributeTargets.Delegate, Inherited = false, AllowMultiple = false)]
  public sealed class NombreAttribute : Attribute
  {
    /// <summary>
    /// Set only by the constructor, so the name cannot change after the attribute is built.
    /// </summary>
    public string Nombre
    {
      get;
      private set;
    }

    public NombreAttribute(string p_nombre)
    {
      this.Nombre = p_nombre;
    }
  }

  /// <summary>
  /// Constantes del tamaño de tipos de dato.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
  public class SizeAttribute : Attribute
  {
    /// <summary>
    /// Longitud máxima de los datos (opcional).
    /// </summary>
    public int StringLength
    {
      get;
      private set;
    }

    /// <summary>
    /// Tamaño máximo de la parte entera.
    /// </summary>
    public byte NumericPrecision
    {
      get;
      private set;
    }

    /// <summary>
    /// Tamaño máximo de la parte decimal.
    /// </summary>
    public byte NumericScale
    {
      get;
      private set;
    }

    /// <summary>
    /// NumericPrecision and NumericScale keep their default of 0 here.
    /// </summary>
    public SizeAttribute(int stringLength)
    {
      this.StringLength = stringLength;
    }

    /// <summary>
    /// StringLength keeps its default of 0; for example NUMBER(10, 2) yields precision 10, scale 2,
    /// length 0.
    /// </summary>
    public SizeAttribute(byte numericPrecision, byte numericScale)
    {
      this.NumericPrecision = numericPrecision;
      this.NumericScale = numericScale;
    }
  }

  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
  public sealed class VARCHAR2Attribute : SizeAttribute
  {
    /// <summary>
    /// Without an argument the length defaults to 32768.
    /// </summary>
    public VARCHAR2Attribute() : base(32768) { }
    public VARCHAR2Attribute(int p_longitud) : base(p_longitud) { }
  }

  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
  public sealed class ROWIDAttribute : SizeAttribute
  {
    public ROWIDAttribute() : base(18) { }
  }

  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
  public sealed class NUMBERAttribute : SizeAttribute
  {
    /// <summary>
    /// Defaults to precision 38 and scale 0; the one-argument form also fixes scale at 0.
    /// </summary>
    public NUMBERAttribute() : base(38, 0) { }
    public NUMBERAttribute(byte p_precision) : base(p_precision, 0) { }
    public NUMBERAttribute(byte p_precision, byte p_escala) : base(p_precision, p_escala) { }
  }

  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
  public sealed class DATEAttribute : Attribute
  { }
}
