// The example host: does the Zenrolor equipment host's part for one Equip class of the plug-in, and no more.
//   EquipHost <equip> read <block> <start> <len>
//   EquipHost <equip> write <block> <start> <word>...
// <equip> is BinaryFilePlc.Default, SqlitePlc.Default or SqlitePlc.Sqlite; SQLITE_FILE names SqlitePlc.Sqlite's database.
using System;
using System.Linq;
using System.Reflection;
using Zenrolor.Equips;
using Zenrolor.Equips.Connection.Sqlite;

namespace EquipHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Assembly plugin = Assembly.Load("Zenrolor.Equip.FictitiousPlc");
            // The class is found by name, e.g. "SqlitePlc.Default" gives
            // Zenrolor.Equip.FictitiousPlc.SqlitePlc.Default.Equip; an unknown name throws instead
            // of giving null.
            BaseEquip equip = (BaseEquip)Activator.CreateInstance(plugin.GetType("Zenrolor.Equip.FictitiousPlc." + args[0] + ".Equip", true));
            // An unset SQLITE_FILE gives an empty path.
            equip.Main = new EquipMain { ConnType = new ConnType { SQLiteFileFullPath = Environment.GetEnvironmentVariable("SQLITE_FILE") ?? string.Empty } };
            equip.Open();
            bool ret;
            if (args[1] == "read")
            {
                object[] buff;
                ret = equip.Read(args[2], int.Parse(args[3]), int.Parse(args[4]), out buff);
                if (ret)
                {
                    Console.WriteLine(string.Join(",", buff));
                }
            }
            else
            {
                // The words go in as strings, not numbers.
                ret = equip.Write(int.Parse(args[2]), int.Parse(args[3]), args.Skip(4).ToArray<object>());
            }
            equip.Close();
            Console.WriteLine(ret);
            // Exit code 0 only when the read or write succeeded.
            return ret ? 0 : 1;
        }
    }
}
