/*
 * Sets up a MySQL table, function and procedures on one connection, then has an ObjectDriver build
 * delegates whose names or Nombre attribute match those routines, and calls them all in one
 * committed transaction. Preparar must run first so the routines exist; the fourth delegate
 * instead takes its SQL text as an argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Dalrazo;
using Dalrazo.Bd;
using MySql.Data.MySqlClient;

namespace Dalrazo.Bd.Ejemplo
{
	public interface IProducto
	{
		string Nombre { get; }
		decimal Precio { get; }
	}

	/// <summary>
	/// The attribute supplies the SQL name calcular_iva, which differs from the delegate type name.
	/// </summary>
	[Nombre("calcular_iva")]
	public delegate decimal CalcularIva(IDbTransaction p_transaccion, decimal p_importe, int p_porcentaje);

	/// <summary>
	/// The out parameter lines up with OUT p_cociente of the Dividir procedure; names keep the SQL
	/// p_ spelling.
	/// </summary>
	public delegate void Dividir(IDbTransaction p_transaccion, int p_dividendo, int p_divisor, out int p_cociente);

	public delegate IEnumerable<IProducto> ProductosDesde(IDbTransaction p_transaccion, decimal p_precioMinimo);

	public delegate IEnumerable<IProducto> ConsultarProductos(IDbTransaction p_transaccion, string p_sql, string p_patron);

	public static class Program
	{
		// Cadena de conexión: variable de entorno DALRAZO_BD, o el servidor de scripts/iniciar-bd.sh.
		public static string Conexion = Environment.GetEnvironmentVariable("DALRAZO_BD")
			?? "Server=127.0.0.1;Port=3307;Database=dalrazo;Uid=dalrazo;Pwd=dalrazo;SslMode=Disabled;CheckParameters=false";

		public static void Main()
		{
			using (var conexion = new MySqlConnection(Conexion))
			{
				conexion.Open();
				Preparar(conexion);
				Trace.Listeners.Add(new ConsoleTraceListener());

				var driver = new ObjectDriver("MySql.Data");
				var calcularIva = driver.Crear<CalcularIva>();
				var dividir = driver.Crear<Dividir>();
				var productosDesde = driver.Crear<ProductosDesde>();
				var consultarProductos = driver.CrearSql<ConsultarProductos>();

				using (var transaccion = conexion.BeginTransaction())
				{
					// Traced: 200 * 21 / 100 gives 42.
					Console.WriteLine("IVA de 200 al 21 %: {0}", calcularIva(transaccion, 200m, 21));
					int cociente;
					// DIV is integer division, so 17 DIV 5 leaves 3 in cociente.
					dividir(transaccion, 17, 5, out cociente);
					Console.WriteLine("17 / 5 = {0}", cociente);
					// With a minimum of 2, pera (2.50) and queso (7.80) come back in name order;
					// pan (1.20) is excluded.
					foreach (var producto in productosDesde(transaccion, 2m))
						Console.WriteLine("Producto desde 2: {0} a {1}", producto.Nombre, producto.Precio);
					// The @p_patron placeholder matches the p_patron parameter name; the pattern
					// p% matches pan and pera.
					foreach (var producto in consultarProductos(transaccion, "SELECT nombre, precio FROM producto WHERE nombre LIKE @p_patron ORDER BY nombre", "p%"))
						Console.WriteLine("Producto que empieza por p: {0} a {1}", producto.Nombre, producto.Precio);
					transaccion.Commit();
				}
			}
		}

		private static void Preparar(MySqlConnection p_conexion)
		{
			// Each CREATE is preceded by a DROP IF EXISTS, so the program can run again on the
			// same database.
			var sentencias = new[] {
				"DROP TABLE IF EXISTS producto",
				"CREATE TABLE producto (nombre VARCHAR(40), precio DECIMAL(10, 2))",
				"INSERT INTO producto VALUES ('pan', 1.20), ('pera', 2.50), ('queso', 7.80)",
				"DROP FUNCTION IF EXISTS calcular_iva",
				"CREATE FUNCTION calcular_iva(p_importe DECIMAL(10, 2), p_porcentaje INT) RETURNS DECIMAL(10, 2) DETERMINISTIC RETURN p_importe * p_porcentaje / 100",
				"DROP PROCEDURE IF EXISTS Dividir",
				"CREATE PROCEDURE Dividir(IN p_dividendo INT, IN p_divisor INT, OUT p_cociente INT) SET p_cociente = p_dividendo DIV p_divisor",
				"DROP PROCEDURE IF EXISTS ProductosDesde",
				"CREATE PROCEDURE ProductosDesde(IN p_precioMinimo DECIMAL(10, 2)) SELECT nombre, precio FROM producto WHERE precio >= p_precioMinimo ORDER BY nombre"
			};
			foreach (var sentencia in sentencias)
				using (var comando = new MySqlCommand(sentencia, p_conexion))
					comando.ExecuteNonQuery();
		}
	}
}
