// Stand-in for a device's NV item store: nv.xml in the device folder holds each item's number,
// name, subscription and value.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Quts
{
    public class NvItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Sub { get; set; }
        public string Value { get; set; }
    }

    public partial class DeviceFolder
    {
        private string NvXml
        {
            get { return System.IO.Path.Combine(Path, "nv.xml"); }
        }

        public List<NvItem> ReadNv()
        {
            if (!File.Exists(NvXml)) return new List<NvItem>();
            return XElement.Load(NvXml).Elements("item").Select(i => new NvItem
            {
                Id = (int)i.Attribute("id"),
                Name = (string)i.Attribute("name"),
                Sub = (int)i.Attribute("sub"),
                Value = i.Value
            }).ToList();
        }

        public void WriteNv(IEnumerable<NvItem> items)
        {
            new XElement("nv", items.OrderBy(i => i.Id).ThenBy(i => i.Sub).Select(i =>
                new XElement("item", new XAttribute("id", i.Id), new XAttribute("name", i.Name), new XAttribute("sub", i.Sub), i.Value))).Save(NvXml);
        }
    }
}
