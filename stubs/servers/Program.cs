// Stand-in for the game's directory server and game server, which are not rebuilt. It does only
// enough to talk to the client: the directory server hands out a version XML and a server list,
// the game server pushes the game-data packets of the file it is given, prints the commands it
// receives and answers keepalives. Both listen on 127.0.0.1 only. All integers on the wire are little-endian.

using System;
using System.Collections.Generic;
using System.IO;

namespace Servers
{
    public static class Program
    {
        private const int EXIT_BAD_ARGS = 2;

        private const string USAGE =
            "usage:\n" +
            "  servers dir  --port P --version <version.xml> --servers <serverlist.txt>\n" +
            "  servers game --port P [--packets <file>]\n" +
            "  servers --help\n" +
            "\n" +
            "Both listen on 127.0.0.1:P (P = 0 picks a free port; the listening line shows it).\n" +
            "dir:  each client gets [int32 n][version XML][int32 m][server list] and is closed.\n" +
            "game: each client gets the --packets lines as GameDataSend frames; PlayerCommand\n" +
            "      frames are printed, KeepAlive frames are answered.\n" +
            "--packets file: one packet per line as hex bytes, whitespace ignored, '#' starts a\n" +
            "      comment, blank lines skipped.\n";

        public static int Main(string[] args)
        {
            StreamWriter stdout = new StreamWriter(Console.OpenStandardOutput());
            stdout.AutoFlush = true;
            Console.SetOut(TextWriter.Synchronized(stdout));

            foreach (string a in args)
            {
                if (a == "--help" || a == "-h")
                {
                    Console.Write(USAGE);
                    return 0;
                }
            }
            if (args.Length == 0)
            {
                return BadArgs("missing mode (dir or game)");
            }

            Dictionary<string, string> opts = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                string name = args[i];
                if (!name.StartsWith("--") || i + 1 >= args.Length)
                {
                    return BadArgs("bad argument '" + name + "'");
                }
                opts[name] = args[++i];
            }

            string mode = args[0];
            string[] allowed;
            if (mode == "dir")
            {
                allowed = new string[] { "--port", "--version", "--servers" };
            }
            else if (mode == "game")
            {
                allowed = new string[] { "--port", "--packets" };
            }
            else
            {
                return BadArgs("unknown mode '" + mode + "'");
            }
            foreach (string name in opts.Keys)
            {
                if (Array.IndexOf(allowed, name) < 0)
                {
                    return BadArgs("unknown option '" + name + "' for " + mode);
                }
            }

            int port;
            string portText;
            if (!opts.TryGetValue("--port", out portText))
            {
                return BadArgs("--port is required");
            }
            if (!int.TryParse(portText, out port) || port < 0 || port > 65535)
            {
                return BadArgs("bad port '" + portText + "'");
            }

            try
            {
                if (mode == "dir")
                {
                    string versionPath;
                    string serversPath;
                    if (!opts.TryGetValue("--version", out versionPath) || !opts.TryGetValue("--servers", out serversPath))
                    {
                        return BadArgs("dir needs --version and --servers");
                    }
                    DirServer dir;
                    try
                    {
                        dir = new DirServer(File.ReadAllText(versionPath), File.ReadAllText(serversPath));
                    }
                    catch (IOException e)
                    {
                        return BadArgs(e.Message);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        return BadArgs(e.Message);
                    }
                    dir.Run(port);
                }
                else
                {
                    List<byte[]> packets = new List<byte[]>();
                    string packetsPath;
                    if (opts.TryGetValue("--packets", out packetsPath))
                    {
                        try
                        {
                            packets = GameServer.LoadPackets(packetsPath);
                        }
                        catch (Exception e)
                        {
                            return BadArgs(e.Message);
                        }
                    }
                    new GameServer(packets).Run(port);
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                Console.Error.WriteLine("servers: cannot listen on 127.0.0.1:" + port + ": " + e.Message);
                return 1;
            }
            return 0;
        }

        private static int BadArgs(string message)
        {
            Console.Error.WriteLine("servers: " + message);
            Console.Error.Write(USAGE);
            return EXIT_BAD_ARGS;
        }
    }
}
