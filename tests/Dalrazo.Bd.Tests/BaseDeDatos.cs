/*
 * Test support that opens connections to the test database and captures Trace output. The
 * connection string comes from the DALRAZO_BD environment variable, with a local default. The
 * first successful Abrir in the process runs the schema script, which recreates the routines and
 * the tipos table and resets contador. Traza registers as a listener when built and unregisters on
 * Dispose, so tests wrap the checked calls in a using block.
 */
using System;
using System.Diagnostics;
using System.Text;
using MySql.Data.MySqlClient;
using Xunit;

// Las pruebas comparten el servidor y las trazas de System.Diagnostics.Trace.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalrazo.Bd.Tests
{
	/// <summary>
	/// Conexión al servidor de scripts/iniciar-bd.sh, con las tablas y rutinas de las pruebas.
	/// </summary>
	internal static class BaseDeDatos
	{
		public static readonly string Conexion = Environment.GetEnvironmentVariable("DALRAZO_BD")
			?? "Server=127.0.0.1;Port=3307;Database=dalrazo;Uid=dalrazo;Pwd=dalrazo;SslMode=Disabled;CheckParameters=false";

		/// <summary>
		/// Set only after every statement has succeeded, so a failing statement makes the next
		/// Abrir run the whole script again.
		/// </summary>
		private static bool preparada;

		/// <summary>
		/// Each routine is dropped before it is created, so the script can run again. contador is
		/// emptied and given a single row, so the cross join in LeerTipos returns exactly one row.
		/// </summary>
		private static readonly string[] esquema = {
			"DROP FUNCTION IF EXISTS sumar_ent",
			"CREATE FUNCTION sumar_ent(p_a INT, p_b INT) RETURNS INT DETERMINISTIC RETURN p_a + p_b",
			"DROP FUNCTION IF EXISTS longitud",
			"CREATE FUNCTION longitud(p_texto VARCHAR(40)) RETURNS INT DETERMINISTIC RETURN CHAR_LENGTH(p_texto)",
			"DROP PROCEDURE IF EXISTS Escalar",
			"CREATE PROCEDURE Escalar(IN p_factor INT, INOUT p_valor INT, OUT p_anterior INT) BEGIN SET p_anterior = p_valor; SET p_valor = p_valor * p_factor; END",
			"DROP PROCEDURE IF EXISTS Copiar",
			"CREATE PROCEDURE Copiar(IN p_entero INT, OUT p_copia INT, OUT p_fecha DATETIME) BEGIN SET p_copia = p_entero; SET p_fecha = IF(p_entero IS NULL, NULL, '2024-02-29 10:20:30'); END",
			"DROP PROCEDURE IF EXISTS Fallar",
			"CREATE PROCEDURE Fallar() SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'fallo provocado'",
			"CREATE TABLE IF NOT EXISTS contador (n INT)",
			"DELETE FROM contador",
			"INSERT INTO contador VALUES (0)",
			"DROP TABLE IF EXISTS tipos",
			"CREATE TABLE tipos (b TINYINT(1), f DATETIME, d DECIMAL(12, 3), r DOUBLE, s SMALLINT, i INT, l BIGINT, g FLOAT, us SMALLINT UNSIGNED, ui INT UNSIGNED, ul BIGINT UNSIGNED, t VARCHAR(20))",
			"INSERT INTO tipos VALUES (1, '2001-02-03 04:05:06', 1234.567, 0.25, -7, 123456, 9000000000, 1.5, 65000, 4000000000, 18000000000000000000, 'texto')",
			"DROP PROCEDURE IF EXISTS LeerTipos",
			"CREATE PROCEDURE LeerTipos(IN p_incremento INT) BEGIN UPDATE contador SET n = n + p_incremento; SELECT b, f, d, r, s, i, l, g, us, ui, ul, t, n FROM tipos, contador; END",
		};

		public static MySqlConnection Abrir()
		{
			var conexion = new MySqlConnection(Conexion);
			conexion.Open();
			// The script runs on the connection that was just opened, before that connection is
			// returned to the caller.
			if (!preparada)
			{
				foreach (var sentencia in esquema)
					using (var comando = new MySqlCommand(sentencia, conexion))
						comando.ExecuteNonQuery();
				preparada = true;
			}
			return conexion;
		}
	}

	/// <summary>
	/// Recoge lo que se escribe con System.Diagnostics.Trace mientras existe.
	/// </summary>
	internal class Traza : TraceListener
	{
		private readonly StringBuilder texto = new StringBuilder();

		public Traza()
		{
			// Joining the shared Trace.Listeners collection means any Trace output in the process
			// lands here while this object is registered.
			Trace.Listeners.Add(this);
		}

		public override void Write(string p_mensaje)
		{
			this.texto.Append(p_mensaje);
		}

		public override void WriteLine(string p_mensaje)
		{
			this.texto.AppendLine(p_mensaje);
		}

		public override string ToString()
		{
			return this.texto.ToString();
		}

		protected override void Dispose(bool p_liberando)
		{
			// The listener is removed before the base Dispose, so later tests no longer write into
			// this buffer.
			Trace.Listeners.Remove(this);
			base.Dispose(p_liberando);
		}
	}
}
