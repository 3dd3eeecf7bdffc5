// Takes the part of the COM client program: uses a GarteLor through its interfaces only.
// Arguments: host port user password (localhost, 8090, and nothing for user and password).
using System;
using System.Runtime.InteropServices;
using System.Text;
using Midas;

namespace ObteMex.Example
{
    public static class Program
    {
        /// <summary>
        /// Turns a result into printable text. Byte arrays are read as UTF-8. Object arrays are
        /// joined with ", " using each element's ToString. Anything else goes through
        /// Convert.ToString, which gives "" for null and for DBNull.
        /// </summary>
        private static string Show(object value)
        {
            if (value is byte[])
                return Encoding.UTF8.GetString((byte[])value);
            if (value is object[])
                return "[" + string.Join(", ", (object[])value) + "]";
            return Convert.ToString(value);
        }

        /// <summary>
        /// Returns 0 once every call has run, and 1 when the login is refused or a call throws
        /// COMException. One GarteLor instance is used through both interfaces, so the AS_ calls
        /// run on the same object that got Set_Appserver and ProgramLogin.
        /// </summary>
        public static int Main(string[] args)
        {
            GarteLor garteLor = new GarteLor();
            IServiceGateway gateway = garteLor;
            IAppServer appServer = garteLor;
            try
            {
                // This must come first: the tests show that any call on a GarteLor without
                // Set_Appserver throws COMException.
                gateway.Set_Appserver(args.Length > 0 ? args[0] : "localhost", args.Length > 1 ? args[1] : "8090");
                object dataOut;
                string error;
                // The login goes as a two-element array, user then password. A nonzero result
                // prints the error text instead of the data and ends Main with 1 before any other
                // call.
                int login = gateway.ProgramLogin(new object[] { args.Length > 2 ? args[2] : "", args.Length > 3 ? args[3] : "" }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + (login == 0 ? Show(dataOut) : error));
                if (login != 0)
                    return 1;
                Console.WriteLine("BuscarFechaServidor: " + gateway.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: " + Show(appServer.AS_GetProviderNames()));
                // These are ref arguments. In the tests a DBNull prms reaches the server as one
                // empty string and comes back as "".
                object prms = DBNull.Value, owner = null;
                int recs;
                object records = appServer.AS_GetRecords("Empleados", -1, out recs, 0, "", ref prms, ref owner);
                Console.WriteLine("AS_GetRecords: " + recs + " " + Show(records));
                // ret is printed but not checked. Data and error go on one line, and a null in
                // either adds nothing, since Show and string concatenation turn null into "".
                int ret = gateway.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + ret + " " + Show(dataOut) + error);
                return 0;
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                // This runs on every path out of the try, including the early return and a
                // COMException.
                garteLor.Dispose();
            }
        }
    }
}
