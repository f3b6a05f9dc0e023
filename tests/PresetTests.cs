using System;
using System.IO;
using System.Linq;
using CyroRo;
using LorneRex;
using LorneRex.Concrete;
using LorneRex.Model.Entity;
using LorneRex.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class PresetTests
    {
        [Fact]
        public void A_new_user_gets_the_default_presets_and_keeps_what_is_added_updated_and_removed()
        {
            ScanTool.appData = null;
            File.Delete(StorageFile());
            string email = Guid.NewGuid() + "@example.com";
            Assert.Equal("{\"status\":\"CREATED\"}", Wss.Send("CreateDefaultPresetsIfNewUser", email));
            Assert.Equal("{\"status\":\"DOES_NOT_HAVE_TO\"}", Wss.Send("CreateDefaultPresetsIfNewUser", email));
            Assert.Equal(3, JArray.Parse(Wss.Send("GetPresets", email)).Count);

            Assert.Equal("true", Wss.Send("AddPreset", email, "Receipts", "Colour", "_FA5", "300", "img/r.png", "true"));
            int id = (int)JArray.Parse(Wss.Send("GetPresets", email))[0]["ID"];
            Assert.Equal(id.ToString(), Wss.Send("GetDefaultPreset"));
            Assert.Equal("true", Wss.Send("UpdatePreset", id.ToString(), "Invoices", "Lineart", "_FA3", "_150", "img/i.png", "false"));
            JObject preset = JObject.Parse(Wss.Send("GetPreset", id.ToString()));
            Assert.Equal("Invoices", (string)preset["Name"]);
            Assert.Equal((int)Dpi._150, (int)preset["Dpi"]);
            Assert.Equal("true", Wss.Send("DoesPresetExistWithName", "invoices"));

            Assert.Contains("\"removed\":true", Wss.Send("RemovePreset", id.ToString()));
            Assert.Equal("false", Wss.Send("DoesPresetExistWithName", "Invoices"));

            string other = Guid.NewGuid() + "@example.com";
            Assert.Equal("{\"status\":\"CREATED\"}", Wss.Send("CreateDefaultPresetsIfNewUser", other));
            Assert.Empty(JArray.Parse(Wss.Send("GetPresets", other)).Select(p => (int)p["ID"]).Intersect(JArray.Parse(Wss.Send("GetPresets", email)).Select(p => (int)p["ID"])));

            Assert.Equal("true", Wss.Send("SetDestinationFolder", "/tmp"));
            Assert.Equal("/tmp", Wss.Send("GetDestinationFolder"));
            Assert.Contains("\"isSpecified\":\"True\"", Wss.Send("IsDestinationDirectorySpecified"));
            Assert.Equal("/tmp", new AppDataSerializer(StorageFile()).Deserialize().DestinationFolder);
        }

        [Fact]
        public void GetSaveFile_shows_the_kept_presets_and_DeleteSaveFile_removes_the_file()
        {
            string email = Guid.NewGuid() + "@example.com";
            Wss.Send("CreateDefaultPresetsIfNewUser", email);
            Assert.Equal("true", Wss.Send("AddPreset", email, "Letters", "Colour", "_FA4", "300", "img/l.png", "false"));

            JObject saveFile = JObject.Parse(Wss.Send("GetSaveFile"));
            Assert.Equal(StorageFile(), (string)saveFile["path"]);
            Assert.Contains("\"Name\":\"Letters\"", (string)saveFile["content"]);

            Assert.Equal("{\"success\":true}", Wss.Send("DeleteSaveFile"));
            Assert.False(File.Exists(StorageFile()));
            Assert.Equal("true", Wss.Send("AddPreset", email, "Letters", "Colour", "_FA4", "300", "img/l.png", "false"));
        }

        static string StorageFile()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Priratro365Data", "storage_0.1.json");
        }

        static E365Server ServerWithNewAppData()
        {
            ScanTool.appData = new AppDataWrapper();
            ScanTool.serializer = new AppDataSerializer(Path.GetTempFileName());
            return new E365Server();
        }

        [Fact]
        public void GetPresets_lists_the_default_preset_first()
        {
            E365Server server = ServerWithNewAppData();
            server.CreateDefaultPresetsIfNewUser("user@example.com");
            server.SetDefaultPreset("2");

            JArray presets = JArray.Parse(server.GetPresets("user@example.com"));

            Assert.Equal(new[] { 2, 1, 0 }, presets.Select(p => (int)p["ID"]));
            Assert.Equal(new[] { true, false, false }, presets.Select(p => (bool)p["isDefault"]));
            Assert.False(ScanTool.appData.IsFirstTimeOfAddin);
        }

        [Fact]
        public void Duplicate_name_checks_ignore_case_and_the_preset_being_edited()
        {
            E365Server server = ServerWithNewAppData();
            server.CreateDefaultPresetsIfNewUser("user@example.com");

            Assert.Equal("true", server.DoesPresetExistWithName("COLORED"));
            Assert.Equal("false", server.DoesPresetExistWithName("Sepia"));
            Assert.Equal("false", server.DoesPresetExistWithNameWithoutID("colored", "1"));
            Assert.Equal("true", server.DoesPresetExistWithNameWithoutID("colored", "0"));
        }

        [Fact]
        public void Serialize_then_Deserialize_keeps_presets_default_first_time_flag_and_folder()
        {
            string file = Path.GetTempFileName();
            var saved = new AppDataWrapper { DefaultPresetID = 1, IsFirstTimeOfAddin = false, DestinationFolder = "/scans" };
            saved.Presets.Add(new Preset { ID = 1, Name = "Mine", Color = Color.Lineart, Dpi = Dpi._600, Size = Size._FA5, ThumbnailLink = "img/m.png", User = "u@example.com" });

            new AppDataSerializer(file).Serialize(saved);
            AppDataWrapper read = new AppDataSerializer(file).Deserialize();

            Assert.Equal(1, read.DefaultPresetID);
            Assert.False(read.IsFirstTimeOfAddin);
            Assert.Equal("/scans", read.DestinationFolder);
            Preset preset = Assert.Single(read.Presets);
            Assert.Equal(new object[] { 1, "Mine", Color.Lineart, Dpi._600, Size._FA5, "img/m.png", "u@example.com" },
                new object[] { preset.ID, preset.Name, preset.Color, preset.Dpi, preset.Size, preset.ThumbnailLink, preset.User });
            Assert.True(new AppDataWrapper().IsFirstTimeOfAddin);
            Assert.Equal("", new AppDataWrapper().DestinationFolder);
        }
    }
}
