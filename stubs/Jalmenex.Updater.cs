// Stand-in for the Jalmenex.Updater library (no registry serves it here): reads an update folder,
// a URL or a folder path, and downloads the setup program that its config.cfg names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Jalmenex.Updater
{
    public interface IHost
    {
        void SetText(string text);
    }

    public class Parameter
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string CommandArguments { get; set; }
        public string Error { get; set; }
    }

    public class ListEventArgs<T> : EventArgs
    {
        public ListEventArgs(IList<T> items)
        {
            Items = items;
        }

        public IList<T> Items { get; }
    }

    public class LoaderOfUpdates
    {
        private const string ConfigFileName = "config.cfg";
        private readonly string _updateFolder;
        private readonly List<Parameter> _parameters = new List<Parameter>();
        private string _config;

        // updateFolder: the folder beside the program that keeps the downloaded update
        public LoaderOfUpdates(string baseAddress, string updateFolder)
        {
            BaseAddress = baseAddress;
            _updateFolder = updateFolder;
        }

        public string BaseAddress { get; }

        public event EventHandler<ListEventArgs<Parameter>> AllTasksCompleted;

        public IAsyncResult BeginOpenFile(string fileName, AsyncCallback callback, object state)
        {
            var task = Task.Factory.StartNew(s => OpenFile(BaseAddress, fileName), state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        public Stream EndOpenFile(IAsyncResult result) => ((Task<Stream>)result).GetAwaiter().GetResult();

        public static void LoadFileAsync(string address, string fileName, Action<Stream> loaded, Action<Exception> failed)
        {
            Task.Run(() => OpenFile(address, fileName)).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    failed(t.Exception.InnerException);
                else
                    loaded(t.Result);
            });
        }

        public void AnalyzeConfigFile(Stream stream)
        {
            using (var reader = new StreamReader(stream))
                _config = reader.ReadToEnd();
            var values = ReadConfig(_config);
            _parameters.Clear();
            if (values.TryGetValue("Name", out var name) && values.TryGetValue("Version", out var version))
            {
                values.TryGetValue("CommandArguments", out var arguments);
                _parameters.Add(new Parameter { Name = name, Version = version, CommandArguments = arguments });
            }
        }

        public IEnumerable<Parameter> GetExecutableParameters() => _parameters;

        // true when the update is newer than the one that Run kept in directory, or when none was kept
        public bool ExistUpdates(string directory)
        {
            if (!_parameters.Any())
                return false;
            var keptConfig = Path.Combine(directory, _updateFolder, ConfigFileName);
            if (!File.Exists(keptConfig))
                return true;
            return !ReadConfig(File.ReadAllText(keptConfig)).TryGetValue("Version", out var keptVersion)
                || new Version(_parameters[0].Version) > new Version(keptVersion);
        }

        public void Run(string directory, IHost host)
        {
            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            Task.Run(() =>
            {
                var parameter = _parameters[0];
                parameter.Error = null;
                try
                {
                    var folder = Directory.CreateDirectory(Path.Combine(directory, _updateFolder)).FullName;
                    var setupPath = Path.Combine(folder, Path.GetFileName(parameter.Name));
                    host.SetText($"Downloading {parameter.Name}");
                    using (var source = OpenFile(BaseAddress, parameter.Name))
                    using (var target = File.Create(setupPath))
                        source.CopyTo(target);
                    File.WriteAllText(Path.Combine(folder, ConfigFileName), _config);
                    parameter.Name = setupPath;
                }
                catch (Exception e)
                {
                    parameter.Error = e.Message;
                }
                context.Post(s => AllTasksCompleted?.Invoke(this, new ListEventArgs<Parameter>(_parameters)), null);
            });
        }

        private static Stream OpenFile(string address, string fileName) =>
            WebRequest.Create(new Uri(new Uri(address.TrimEnd('/', '\\') + "/"), fileName)).GetResponse().GetResponseStream();

        private static Dictionary<string, string> ReadConfig(string text)
        {
            var values = new Dictionary<string, string>();
            foreach (var pair in text.Split('\r', '\n').Select(line => line.Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2))
                values[pair[0].Trim()] = pair[1].Trim();
            return values;
        }
    }
}
