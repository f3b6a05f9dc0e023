using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using LorneRex;
using LorneRex.Abstract;
using LorneRex.Concrete;
using LorneRex.Utility;
using Fleck;
using Telemetry.Concrete;
using static CyroRo.ScanTool;

namespace Priratro.Packages.CaptureCore
{
    public class CaptureServer
    {
        private IEnumerable<string> Items()
        {
            for (int i = 0; i < 10; i++)
            {
                yield return "item " + i;
            }
        }

        public void Start()
        {
            foreach (var item in Items())
            {
                Console.WriteLine(item);
            }
            var allSockets = new List<IWebSocketConnection>();

            var server = new Fleck.WebSocketServer("wss://127.0.0.1:38576");
            string certpath = Helper.GetCertificatePath();
            server.Certificate = new X509Certificate2(certpath, "<certificate-password>");
            bool isRestart = false;
            Extensions.Log(this, "startws");
            server.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    isRestart = true;
                    Extensions.Log(this, "inside onOpen " + DateTime.Now);
                    allSockets.Add(socket);
                };
                socket.OnError = error =>
                {
                    Extensions.Log(this, "inside onError=" + error);
                    EventLogger.LogException(error, new Dictionary<string, string> { { "Type", "WebSocketError" } });
                };
                socket.OnClose = () =>
                {
                    isRestart = true;
                    Extensions.Log(this, "inside onClose " + DateTime.Now);
                };
                socket.OnMessage = message =>
                {
                    string version = currentSaveFileVersion;
                    Extensions.Log(this, "scantool constructor");
                    var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    var appFolder = "Priratro365Data";
                    var directory = Path.Combine(appDataPath, appFolder);
                    var fileName = Path.Combine(Path.Combine(appDataPath, appFolder), "storage_" + version + ".json");
                    Extensions.Log(this, fileName);
                    serializer = new AppDataSerializer(fileName);
                    if (!Directory.Exists(directory))
                    {
                        Extensions.Log(this, directory + " is not exists. create directory=" + Path.Combine(appDataPath, appFolder));
                        Directory.CreateDirectory(Path.Combine(appDataPath, appFolder));
                    }
                    if (!File.Exists(fileName))
                    {
                        Extensions.Log(this, fileName + " is not exists ");
                        new FileStream(fileName, FileMode.OpenOrCreate).Close();
                    }
                    bool isVersionFileExists = false;
                    DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                    foreach (var file in directoryInfo.EnumerateFiles())
                    {
                        if (file.Name.StartsWith("storage") && file.Name.EndsWith(".json"))
                        {
                            if (file.Name.Contains(version))
                            {
                                isVersionFileExists = true;
                                if (File.ReadAllText(fileName).Length < 3)
                                {
                                    isVersionFileExists = false;
                                    break;
                                }
                                if (appData != null)
                                {
                                    break;
                                }
                                appData = serializer.Deserialize();
                                break;
                            }
                            else
                            {
                                File.Delete(Path.Combine(directory, file.Name));
                            }
                        }
                    }
                    if (!isVersionFileExists)
                    {
                        appData = new AppDataWrapper();
                        serializer.Serialize(appData);
                    }
                    IE365Server _server = new E365Server();
                    string response = E365Helper.InvokeMethod(message, _server);
                    socket.Send(response);
                };
            });
        }
    }
}
