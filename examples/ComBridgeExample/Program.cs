/*
 * Drives ComAppServerClient from the command line: it sets the server address and service name,
 * logs in with user and password, prints the login data and table names, then runs each further
 * argument as SQL, printing its rows or the error, and disposes the client.
 */
using System;
using ComBridge;

namespace ComBridgeExample
{
    // Does the Delphi client's part: ComBridgeExample ADDRESS SERVICE USER PASSWORD [SQL...]
    public static class Program
    {
        public static void Main(string[] args)
        {
            var client = new ComAppServerClient();
            client.Set_Appserver(args[0], args[1]);
            object data;
            string error;
            if (client.ProgramLogin(new object[] { args[2], args[3] }, out data, out error) != 0)
                Console.WriteLine(error);
            else
            {
                Console.WriteLine("Ingreso: " + Text(data));
                Console.WriteLine("Tablas: " + Text(client.AS_GetProviderNames()));
                for (int i = 4; i < args.Length; i++)
                {
                    Console.WriteLine(args[i]);
                    if (client.EjecutarSQL(new object[] { args[i] }, out data, out error) != 0)
                        Console.WriteLine("  " + error);
                    else
                        foreach (object row in (object[])data)
                            Console.WriteLine("  " + Text(row));
                }
            }
            client.Dispose();
        }

        static string Text(object value)
        {
            // Recurses into nested object[], so the row {1, "x", 2} prints as 1, x, 2, and a null
            // value prints as empty text.
            return value is object[] ? string.Join(", ", Array.ConvertAll((object[])value, Text)) : Convert.ToString(value);
        }
    }
}
