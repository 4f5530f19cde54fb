// Stand-in for the Zenrolor equipment host's Zenrolor.Equips.BaseEquip, which no registry serves:
// the base class that the host creates, configures and drives, with only the members that the plug-in uses.
namespace Zenrolor.Equips
{
    public abstract class BaseEquip
    {
        public bool State { get; set; }

        public EquipMain Main { get; set; }

        public abstract bool Open();

        public abstract bool Read(string block, int start, int len, out object[] buff);

        public abstract bool Write(int block, int start, object[] buff);

        public abstract void Close();
    }

    /// <summary>
    /// The equipment's configuration that the host hands in: its connection settings.
    /// </summary>
    public class EquipMain
    {
        public object ConnType { get; set; }
    }
}
