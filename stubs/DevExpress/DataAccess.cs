// Stand-in for DevExpress Reporting (its SQL data source), which no registry here serves.
// Fills each query through Microsoft.Data.SqlClient.
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace DevExpress.DataAccess.Sql
{
    public class QueryParameter
    {
        public QueryParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class CustomSqlQuery
    {
        public CustomSqlQuery(string name, string sql)
        {
            Name = name;
            Sql = sql;
        }

        public string Name { get; }
        public string Sql { get; }
        public List<QueryParameter> Parameters { get; } = new List<QueryParameter>();
    }

    public class SqlDataSource
    {
        readonly string connectionString;

        /// <summary>
        /// The string is used as the connection string itself; in DevExpress this constructor takes
        /// a connection name.
        /// </summary>
        public SqlDataSource(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public List<CustomSqlQuery> Queries { get; } = new List<CustomSqlQuery>();

        /// <summary>
        /// Runs each query with its parameters into a table named after the query.
        /// </summary>
        public DataSet Fill()
        {
            DataSet data = new DataSet();
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                foreach (CustomSqlQuery query in Queries)
                {
                    SqlCommand cmd = new SqlCommand(query.Sql, conn);
                    foreach (QueryParameter parameter in query.Parameters)
                        cmd.Parameters.AddWithValue("@" + parameter.Name, parameter.Value ?? DBNull.Value);
                    new SqlDataAdapter(cmd).Fill(data, query.Name);
                }
            }
            return data;
        }
    }
}
