using System;
using System.Linq;
using System.Reflection;

namespace Html.Tests
{
    // Runs one public static scenario method (found by name in this assembly) in this process, so
    // that its conversions get the free-use count of a new process. Exit code 0 means it passed.
    public static class Program
    {
        public static int Main(string[] args)
        {
            var scenario = typeof(Program).Assembly.GetTypes()
                .Select(type => type.GetMethod(args[0], BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes))
                .Single(method => method != null);
            try
            {
                scenario.Invoke(null, null);
                return 0;
            }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine(ex.InnerException);
                return 1;
            }
        }
    }
}
