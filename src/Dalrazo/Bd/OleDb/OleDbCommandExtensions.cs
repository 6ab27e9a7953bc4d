/*
 * Rewrites a command that uses @name placeholders into one that uses positional ? markers. Each
 * matched placeholder gets its own copy of the named parameter, and the command's parameters are
 * then replaced by those copies in text order.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data;
using System.Linq;

namespace Dalrazo.Bd.OleDb
{
    public static class OleDbCommandExtensions
    {
        public static void ConvertNamedParametersToPositionalParameters(this IDbCommand command)
        {
            var newParameters = new List<IDbDataParameter>();
            // For example, "a = @id or b = @id" with a parameter named "id" becomes "a = ? or b =
            // ?", with copies named @parameter0 and @parameter1. Tokens with no matching parameter
            // stay as written.
            command.CommandText = Regex.Replace(command.CommandText, @"(@@?\w*)", delegate(Match match)
            {
                var originalParameter = command.Parameters.OfType<IDbDataParameter>().FirstOrDefault(a => "@" + a.ParameterName == match.Groups[1].Value);
                if (originalParameter != null)
                {
                    // The index is the count of copies so far, so names follow the order of the
                    // placeholders in the text.
                    var parameterIndex = newParameters.Count;
                    var newParameter = command.CreateParameter();
                    newParameter.ParameterName = "@parameter" + parameterIndex;
                    newParameter.Direction = originalParameter.Direction;
                    newParameter.DbType = originalParameter.DbType;
                    newParameter.Size = originalParameter.Size;
                    newParameter.Scale = originalParameter.Scale;
                    newParameter.Precision = originalParameter.Precision;
                    newParameter.Value = originalParameter.Value;
                    newParameters.Add(newParameter);
                    return "?";
                }
                return match.Value;
            });

            // Clearing must wait until the replacement has run, because the lookup above reads the
            // original parameters.
            command.Parameters.Clear();
            foreach (var newParameter in newParameters)
                command.Parameters.Add(newParameter);
        }
    }
}
