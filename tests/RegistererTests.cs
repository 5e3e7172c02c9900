/*
 * Runs Main of Registerer.exe in-process through reflection and checks its console output and exit
 * code for bad command lines.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace ClientCard.Tests
{
    public class RegistererTests
    {
        // Запускает Registerer.Program.Main и возвращает вывод и код выхода
        private static Tuple<string, int> Run(params string[] args)
        {
            Assembly registerer = Assembly.LoadFrom(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Registerer.exe"));
            MethodInfo main = registerer.GetType("Registerer.Program").GetMethod("Main");
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // Output goes into a StringWriter; finally restores the console and resets
            // Environment.ExitCode so later runs start from 0.
            Console.SetOut(output);
            try
            {
                main.Invoke(null, new object[] { args });
                return Tuple.Create(output.ToString().Trim(), Environment.ExitCode);
            }
            finally
            {
                Console.SetOut(console);
                Environment.ExitCode = 0;
            }
        }

        [Fact]
        public void NoArgumentIsInvalidCommandLine()
        {
            // No arguments gives the invalid command line message and code 1.
            Assert.Equal(Tuple.Create("Invalid command line", 1), Run());
        }

        [Fact]
        public void ArgumentThatIsNoGuidIsInvalidClientId()
        {
            // An argument that is not a GUID gives code 10.
            Assert.Equal(Tuple.Create("Invalid client id", 10), Run("client-42"));
        }
    }
}
