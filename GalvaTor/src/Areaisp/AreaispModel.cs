/*
 * One address range: begin and end IP text, plus its areaNo and ispNo.
 */
namespace GalvaTor.Areaisp
{
    public class AreaispModel
    {
        public string ipBegin;

        public string ipEnd;

        public uint areaNo;

        public uint ispNo;
    }
}
