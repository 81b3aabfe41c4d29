// Stand-in for the KNmLorlenor application server's service: each session gets its own in-memory
// SQLite database, filled from AppServer.sql.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using ComBridge.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService
    {
        readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        object user;
        object company;

        public AppServerService()
        {
            db.Open();
            using (var sql = new StreamReader(typeof(AppServerService).Assembly.GetManifestResourceStream("AppServer.sql")))
                Rows(sql.ReadToEnd());
        }

        // The rows of sql, each an object[] of its values; an SQLite error becomes a fault.
        object[] Rows(string sql, params object[] args)
        {
            var command = new SqliteCommand(sql, db);
            for (int i = 0; i < args.Length; i++)
                command.Parameters.AddWithValue("@p" + i, args[i]);
            var rows = new List<object>();
            try
            {
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(Array.ConvertAll(row, value => value is DBNull ? null : value));
                    }
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
            return rows.ToArray();
        }

        void LoggedIn()
        {
            if (user == null)
                throw new FaultException("La sesión no ha ingresado");
        }

        object[] Columns(string ProviderName)
        {
            return Array.ConvertAll(Rows("PRAGMA table_info(" + ProviderName + ")"), column => ((object[])column)[1]);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            var errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                var values = new string[row.Length];
                for (int i = 0; i < row.Length; i++)
                    values[i] = "@p" + i;
                try
                {
                    Rows("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", values) + ")", row);
                }
                catch (FaultException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            object[] rows = Rows(CommandText != "" ? CommandText : "SELECT * FROM " + ProviderName);
            if (Count != -1 && rows.Length > Count)
                Array.Resize(ref rows, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            return Array.ConvertAll(Rows("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"), row => ((object[])row)[0]);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            return Columns(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            object[] rows = Rows("SELECT * FROM " + ProviderName + " WHERE " + Columns(ProviderName)[0] + " = @p0", Row);
            return rows.Length == 0 ? null : rows[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            Rows(CommandText);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] rows = Rows("SELECT USUARIO, NOMBRE FROM USUARIOS WHERE USUARIO = @p0 AND CLAVE = @p1", pDataIN);
            if (rows.Length == 0)
            {
                pDataOUT = null;
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            pDataOUT = (object[])rows[0];
            pStError = "";
            user = pDataOUT[0];
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            Rows("INSERT INTO SALIDAS VALUES (@p0, @p1, @p2, @p3)", user, company, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = Array.ConvertAll(pArrPrograma, programa =>
            {
                object[] rows = Rows("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p0", programa);
                return rows.Length == 0 ? "" : ((object[])rows[0])[0];
            });
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            try
            {
                pDataOUT = Rows((string)pDataIN[0]);
                pStError = "";
                return 0;
            }
            catch (FaultException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }
    }
}
