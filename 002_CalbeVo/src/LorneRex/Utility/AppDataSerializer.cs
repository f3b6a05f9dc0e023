using System.IO;
using Newtonsoft.Json;

namespace LorneRex.Utility
{
    public class AppDataSerializer
    {
        private readonly string fileName;

        public AppDataSerializer(string fileName)
        {
            this.fileName = fileName;
        }

        public void Serialize(AppDataWrapper appData)
        {
            File.WriteAllText(fileName, JsonConvert.SerializeObject(appData));
        }

        public AppDataWrapper Deserialize()
        {
            return JsonConvert.DeserializeObject<AppDataWrapper>(File.ReadAllText(fileName));
        }
    }
}
