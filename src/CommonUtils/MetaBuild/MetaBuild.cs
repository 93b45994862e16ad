using System;
using System.Collections.Generic;

namespace Talvavan.CommonUtils.MetaBuild
{
    public class MetaBuild
    {
        public MetaBuild(string path)
        {
            MetaBuildPath = path;
        }

        public string MetaBuildPath { get; private set; }
        public string MetaBuildId { get; private set; }
        public List<string> StorageTypes { get; private set; }
        public List<string> ProductFlavors { get; private set; }

        public void ReadMeta()
        {
            throw new NotImplementedException();
        }

        public string GetDeviceProgrammerFile(string memoryType, string flavor)
        {
            throw new NotImplementedException();
        }

        public bool FlattenMetaBuild(string outFolder, string memoryType, string flavor, string deviceProgrammer)
        {
            throw new NotImplementedException();
        }
    }
}
