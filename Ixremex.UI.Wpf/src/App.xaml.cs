/*
 * Sets up the application. The constructor hooks crash handlers, raises the thread-pool minimums,
 * configures GC and fills a LightInject container with the RecEngine Basler camera services, the
 * app services and the presenters. OnStartup then logs the launch, writes hardware metadata and
 * shows the EULA presenter resolved from that container, so all registration has to be done in the
 * constructor first. Unhandled exceptions are reported to the user as a generic message and saved
 * as serialized JSON under the roaming AppData folder.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using LightInject;
using RecEngine.Engine.Abstractions.Discovery;
using RecEngine.Engine.Abstractions.Providers;
using RecEngine.Engine.Abstractions.VendorModules;
using RecEngine.VendorLibs.Basler;
using RecEngine.VendorLibs.Basler.Core.Providers;
using RecEngine.VendorLibs.Basler.Discovery;
using Ixremex.Application;
using Ixremex.Application.LaunchLogger;
using Ixremex.Application.Providers;
using Ixremex.Application.Services.VideoDeviceManager;
using Ixremex.UI.Wpf.Presenters;
using Ixremex.UI.Wpf.Services.AppManager;
using Ixremex.UI.Wpf.Services.CountdownTimer;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Ixremex.UI.Wpf.Services.GC;
using Newtonsoft.Json;
using Ixremex.Application.Helpers;
using Array = System.Array;

namespace Ixremex.UI.Wpf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Shape serialized to JSON by ExportHardwareMetadata; the property names become the JSON
        /// keys.
        /// </summary>
        public class HardwareMetadata
        {
            public string Cid { get; set; }
            public string Msn { get; set; }
        }

        /// <summary>
        /// Created in the constructor and also registered into itself as IServiceContainer, so
        /// resolved types can take the container as a dependency.
        /// </summary>
        private readonly ServiceContainer _serviceContainer;
        
        /// <summary>
        /// Builds %AppData%\IXREMEX\Challenge\Logs level by level, then writes the file in one
        /// call, replacing any file with the same name.
        /// </summary>
        private static void SaveToDisk(string logJson, string fileName)
        {
            var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var ixremexDir = @"IXREMEX";
            var challengeDir = "Challenge";
            var logFileDir = "Logs";

            var appDir = Path.Combine(appDataDir, ixremexDir);
            var challengeDirPath = Path.Combine(appDataDir, ixremexDir, challengeDir);
            var logFileDirPath = Path.Combine(appDataDir, ixremexDir, challengeDir, logFileDir);

            if (!Directory.Exists(Path.Combine(appDataDir, ixremexDir)))
            {
                Directory.CreateDirectory(appDir);
            }
            if (!Directory.Exists(Path.Combine(appDataDir, ixremexDir, challengeDir)))
            {
                Directory.CreateDirectory(challengeDirPath);
            }

            if (!Directory.Exists(Path.Combine(appDataDir,ixremexDir, challengeDir, logFileDir)))
            {
                Directory.CreateDirectory(logFileDirPath);
            }
            
            // The JSON is passed through BinaryStringHelper first, and the UTF-8 bytes of the
            // string it returns are what get written, so the file does not hold the raw JSON text.
            var encodedJson = BinaryStringHelper.ConvertStringToBinary(logJson);
            var bytes = System.Text.Encoding.UTF8.GetBytes(encodedJson);


            var filePath = Path.Combine(appDataDir, ixremexDir, challengeDir, logFileDir, fileName);
            System.IO.File.WriteAllBytes(filePath, bytes);
        }


        /// <summary>
        /// The message box is modal and blocks the calling thread until it is dismissed; only after
        /// that is the exception serialized and saved.
        /// </summary>
        private void LogError(Exception exception)
        {
            
            MessageBox.Show("Unknown error occured", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            
            var deviceTimeStamp = DateTime.UtcNow;
            
            // The name uses the UTC tick count, so later failures get larger numbers and the files
            // sort by time.
            var logFileName = $"log-{deviceTimeStamp.Ticks}.bin";

            SaveToDisk(JsonConvert.SerializeObject(exception),logFileName);
        }
        
        public App()
        {
            // Raised for exceptions that no code catches, on any thread, so LogError can run off
            // the UI thread here.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                var e = (Exception)args.ExceptionObject;
                LogError(e);
            };
            // A fault in a task that nothing awaits reaches LogError too, on the UI thread, once
            // the task is collected.
            TaskScheduler.UnobservedTaskException += (sender, args) =>
                Dispatcher.InvokeAsync(() => LogError(args.Exception));

            // Multiplies the current minimums by ten for worker threads and by five for I/O
            // threads, e.g. 8 and 8 become 80 and 40, so bursts of work get threads at once
            // instead of waiting for the pool to add them gradually.
            ThreadPool.GetMinThreads(out var minThreads, out var minIo);
            ThreadPool.SetMinThreads( 10 * minThreads, 5 * minIo);

            GcConfigurator.Configure();

            _serviceContainer = new ServiceContainer();

            ModuleConfig.RegisterApplication(_serviceContainer);
            RegisterRecEngine();
            RegisterServices();
            RegisterPresenters();

            _serviceContainer.RegisterSingleton<IServiceContainer>((_) => _serviceContainer);

        }

        /// <summary>
        /// The vendor module and the discovery service are registered under names, and the
        /// CameraProvider factory passes it every IDiscoveryService registration found through
        /// GetAllInstances, here only the Basler one.
        /// </summary>
        private void RegisterRecEngine()
        {
            _serviceContainer.RegisterSingleton<IVendorModule, BaslerModule>("BaslerModule");
            _serviceContainer.RegisterSingleton<IDiscoveryService, BaslerDiscoveryService>("BaslerDiscoveryService");
            _serviceContainer.RegisterSingleton<ICameraProvider>(c => new CameraProvider(_serviceContainer.GetAllInstances<IDiscoveryService>()));
        }
        
        private void RegisterServices()
        {
            // AppManager and CameraService are shared singletons, while each resolve of
            // ICountdownTimer builds a new timer.
            _serviceContainer
                .RegisterSingleton<IAppManager, AppManager>()
                .RegisterTransient<ICountdownTimer, CountdownTimer>()
                .RegisterSingleton<ICameraService, CameraService>()
                ;
        }

        private void RegisterPresenters()
        {
            // Presenters are transient, so each GetInstance call builds a new presenter with its
            // own dependencies.
            _serviceContainer
                .RegisterTransient<SplashScreenPresenter>()
                .RegisterTransient<DashboardPresenter>()
                .RegisterTransient<EulaPresenter>()
                .RegisterTransient<ChallengeBoardPresenter>()
                .RegisterTransient<QuestionPromptPresenter>()
                ;
        }

        /// <summary>
        /// The launch log and the hardware file are written before the EULA presenter is shown;
        /// base.OnStartup runs last, so the Startup event is raised after both.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            LaunchLogger.LogCurrentLaunch();

            ExportHardwareMetadata();
            _serviceContainer.GetInstance<EulaPresenter>().Show();
            base.OnStartup(e);
        }
        
        /// <summary>
        /// Writes the CPU id and motherboard serial as Base64 of UTF-8 JSON shaped like
        /// {"Cid":…,"Msn":…} to hm.mtd. The relative path resolves against the current working
        /// directory, and WriteAllText replaces any existing file.
        /// </summary>
        private static void ExportHardwareMetadata()
        {
            var hardwareMetadata = new HardwareMetadata()
            {
                Cid = HardwareInfoProvider.GetCpuId(),
                Msn = HardwareInfoProvider.GetMotherboardSerialNumber()
            };

            var hardwareMetadataJson = JsonConvert.SerializeObject(hardwareMetadata);

            var stringifiedJson = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hardwareMetadataJson));

            File.WriteAllText("hm.mtd", stringifiedJson);
        }
    }
}
