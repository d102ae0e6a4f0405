// Stand-in for the converter program: apt-param-convert.exe --i FILE -m MAP -O FOLDER --log-file LOG
// writes the input's content to FOLDER/NAME.apt2.xml and to standard output, and appends a line to LOG;
// it does not read the map.
using System;
using System.IO;

namespace AptParamConvert
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var input = Argument(args, "--i");
            var output = Path.Combine(Argument(args, "-O"), Path.ChangeExtension(Path.GetFileName(input), ".apt2.xml"));
            var content = File.ReadAllText(input);
            File.WriteAllText(output, content);
            Console.Write(content);
            File.AppendAllText(Argument(args, "--log-file"), string.Format("Converted {0} to {1}{2}", input, output, Environment.NewLine));
            return 0;
        }

        private static string Argument(string[] args, string name)
        {
            return args[Array.IndexOf(args, name) + 1];
        }
    }
}
