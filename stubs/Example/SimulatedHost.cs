// The host's part, done by the stand-in: creates the simulated rig and the application services
// part 005 takes, creates the catalog database when it is missing, and builds the MCP server.
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using NINA.Astrometry;
using NINA.Core.Model.Equipment;
using NINA.Core.Utility;
using NINA.Core.Utility.WindowService;
using NINA.Equipment.Interfaces;
using NINA.Equipment.Interfaces.Mediator;
using NINA.Mcp.Adapter;
using NINA.PlateSolving;
using NINA.PlateSolving.Interfaces;
using NINA.Profile.Interfaces;
using NINA.Rig;
using NINA.Sequencer.Interfaces.Mediator;
using NINA.ViewModel.Sequencer;
using NINA.WPF.Base.Interfaces;
using NINA.WPF.Base.Interfaces.Mediator;
using NINA.WPF.Base.Interfaces.ViewModel;

namespace NINA.Example;

public static class SimulatedHost
{
    /// <summary>The MCP server on a simulated rig whose files live under the application data folder.</summary>
    public static WebApplication Build(string[] args)
    {
        var data = CoreUtil.APPLICATIONTEMPPATH;
        CreateCatalog();
        var profile = new NINA.Profile.Profile
        {
            Latitude = 47.37, Longitude = 8.54, Elevation = 410,
            FilePath = Path.Combine(data, "Images"),
            DefaultSequenceFolder = Path.Combine(data, "Sequences"),
            SequencerTemplatesFolder = Path.Combine(data, "Sequences", "Templates"),
            SequencerTargetsFolder = Path.Combine(data, "Sequences", "Targets"),
            FilterWheelFilters = new ObserveAllCollection<FilterInfo>(
                new[] { "L", "R", "G", "B", "Ha" }.Select((name, index) => new FilterInfo { Name = name, Position = (short)index })),
        };
        Directory.CreateDirectory(profile.SequencerTemplatesFolder);
        var rig = new SimulatedRig(profile);
        var sequencer = new SequenceMediator(rig);
        Logger.Info($"Simulated rig started; data under {data}");

        return PinsMcpServer.Build(args, services => services
            .AddSingleton<IProfileService>(profile)
            .AddSingleton<ICameraMediator>(rig.Camera)
            .AddSingleton<ITelescopeMediator>(rig.Telescope)
            .AddSingleton<IFocuserMediator>(rig.Focuser)
            .AddSingleton<IFilterWheelMediator>(rig.FilterWheel)
            .AddSingleton<IGuiderMediator>(rig.Guider)
            .AddSingleton<IRotatorMediator>(rig.Rotator)
            .AddSingleton<IFlatDeviceMediator>(rig.FlatDevice)
            .AddSingleton<IDomeMediator>(rig.Dome)
            .AddSingleton<IDomeFollower>(rig.Dome)
            .AddSingleton<ISwitchMediator>(rig.Switch)
            .AddSingleton<IWeatherDataMediator>(rig.Weather)
            .AddSingleton<ISafetyMonitorMediator>(rig.SafetyMonitor)
            .AddSingleton<IImagingMediator>(rig.Imaging)
            .AddSingleton<IImageSaveMediator>(rig.Imaging)
            .AddSingleton<IImageHistoryVM>(rig.History)
            .AddSingleton(rig.AutoFocus)
            .AddSingleton<IWindowServiceFactory>(new HeadlessWindowServiceFactory())
            .AddSingleton<IApplicationStatusMediator>(rig.Status)
            .AddSingleton<IPlateSolverFactory>(new SimulatedPlateSolverFactory(rig))
            .AddSingleton<IAdvancedGuider>(rig.InternalGuider)
            .AddSingleton<ISequenceMediator>(sequencer)
            .AddSingleton<ISequenceNavigationVM>(sequencer)
            .AddSingleton(rig));
    }

    /// <summary>Creates the catalog database from catalog.csv beside the program, when it does not exist yet.</summary>
    private static void CreateCatalog()
    {
        var path = DatabaseInteraction.DatabasePath;
        if (File.Exists(path))
        {
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var connection = new SqliteConnection("Data Source=" + path);
        connection.Open();
        using var transaction = connection.BeginTransaction();
        using (var create = connection.CreateCommand())
        {
            create.CommandText = "CREATE TABLE dsodetail (id TEXT PRIMARY KEY, name TEXT, aliases TEXT, dsotype TEXT NOT NULL, constellation TEXT NOT NULL, " +
                "ra REAL NOT NULL, dec REAL NOT NULL, magnitude REAL, surfacebrightness REAL, sizemax REAL, sizemin REAL, positionangle REAL)";
            create.ExecuteNonQuery();
        }

        var columns = new[] { "id", "name", "aliases", "dsotype", "constellation", "ra", "dec", "magnitude", "surfacebrightness", "sizemax", "sizemin", "positionangle" };
        foreach (var line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, "catalog.csv")).Skip(1))
        {
            var fields = line.Split(',');
            using var insert = connection.CreateCommand();
            insert.CommandText = "INSERT INTO dsodetail VALUES (" + string.Join(", ", columns.Select(column => "$" + column)) + ")";
            for (var index = 0; index < columns.Length; index++)
            {
                object value = fields[index].Length == 0 ? DBNull.Value
                    : index >= 5 ? double.Parse(fields[index], System.Globalization.CultureInfo.InvariantCulture) : fields[index];
                insert.Parameters.AddWithValue("$" + columns[index], value);
            }
            insert.ExecuteNonQuery();
        }
        transaction.Commit();
    }
}
