/*
 * Starts a Produire script host whose library assemblies are stored as byte arrays in a resource
 * set of the executable. The static constructor loads seven libraries from those resources into
 * the shared assemblies dictionary and hooks Resolve for any other assembly the runtime asks for.
 * Main then calls RunCode, which merges further assemblies through PluginManager and unhooks
 * Resolve. RunCode goes on to register the seven libraries as standard plugins, configure a
 * ScriptEngine, and run the script file embedded in the entry assembly.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using Produire;
using Produire.TypeModel;

partial class MainClass
{
    private static ScriptEngine se;
    /// <summary>
    /// Keyed by full assembly display name; a null value marks a name Resolve already tried, so
    /// that name is not loaded again.
    /// </summary>
    public static Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>();

    private static Assembly Resolve(object sender, ResolveEventArgs args)
    {
        string assemblyName = args.Name;
        if (!assemblies.ContainsKey(assemblyName))
        {
            // The null entry is written before loading, so a request for this same name that
            // arrives while the load runs finds the key and returns null instead of recursing.
            assemblies[assemblyName] = null;
            try
            {
                // A missing resource or bad bytes throws here; the empty catch leaves the null
                // entry, and the method returns null for this name.
                Assembly asm = Assembly.Load((byte[])rm.GetObject(assemblyName));
                assemblies[asm.FullName] = asm;
            }
            catch
            {
            }
        }

        return assemblies[assemblyName];
    }

    /// <summary>
    /// The order is needed: resource assemblies are merged while Resolve is still hooked, then the
    /// hook is removed before plugins load and the engine starts.
    /// </summary>
    internal void RunCode(string[] args)
    {
        // 拡張アセンブリのインスタンス作成
        assemblies = PluginManager.GetResourceAssemblies(assemblies);

        // Assembly Resolver 解除
        AppDomain.CurrentDomain.AssemblyResolve -= Resolve;

        // 基本拡張子の読みこみ
        PluginManager.LoadBaseLibrary();

        // 最上位スコープ
        PluginManager pluginManager = new PluginManager();
        // Each key must equal the FullName stored by the static constructor, character for
        // character, or the indexer throws KeyNotFoundException.
        pluginManager.LoadAsStandard(assemblies["utopiat.Host, Version=0.1.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "utopiat.Host.dll");
        pluginManager.LoadAsStandard(assemblies["Produire.Core, Version=0.1.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Core.dll");
        pluginManager.LoadAsStandard(assemblies["Produire.WinControl, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.WinControl.dll");
        pluginManager.LoadAsStandard(assemblies["utopiat.Control, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "utopiat.Control.dll");
        pluginManager.LoadAsStandard(assemblies["Produire.File, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.File.dll");
        pluginManager.LoadAsStandard(assemblies["Produire.PGraphics, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.PGraphics.dll");
        pluginManager.LoadAsStandard(assemblies["Produire.WMP, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"], "Produire.WMP.dll");

        // メッセージノーティファイア名を取得
        ScriptEngine.SetMessageNotifierName("Produire.CoreLibrary.WinFormMessageNotifier, Produire.WinControl, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11");

        // スクリプトエンジンのインスタンス作成
        se = new ScriptEngine();

        // コマンドライン引数を渡す
        se.ApplicationArguments = args;

        se.SetInvokeControl();

        // The script is looked up in the entry assembly under these names; a null result ends
        // RunCode without running anything.
        ProduireFile file = ProduireFile.Load(Assembly.GetEntryAssembly(), "MID2BAR_2_6_0_trial", "MID2BAR_2_6_0_trial.rdrx");

        // スクリプトファイルがなかった場合,ここでプログラムを終了させる
        if (file == null)
        {
            return;
        }

        // Run receives pluginManager, so the libraries registered above form the script's
        // top-level scope.
        se.Run(file, pluginManager);
    }

    /// <summary>
    /// Both the static constructor and Resolve read assembly bytes from this one resource set.
    /// </summary>
    static ResourceManager rm = new ResourceManager("MID2BAR_2_6_0_trial.PApplication", typeof(MainClass).Assembly);

    static MainClass()
    {
        // Hooked first, so an exception from the loads below reaches HandleException.
        AppDomain.CurrentDomain.UnhandledException += HandleException;

        Assembly asm;
        
        // These loads run before any Produire type is touched, so every name RunCode later looks
        // up in assemblies is already present.
        asm=Assembly.Load((byte[])rm.GetObject("utopiat.Host, Version=0.1.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
        assemblies[asm.FullName] = asm;
        asm=Assembly.Load((byte[])rm.GetObject("Produire.Core, Version=0.1.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
        assemblies[asm.FullName] = asm;
        asm=Assembly.Load((byte[])rm.GetObject("Produire.WinControl, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
        assemblies[asm.FullName] = asm;
        asm=Assembly.Load((byte[])rm.GetObject("utopiat.Control, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
        assemblies[asm.FullName] = asm;
        asm=Assembly.Load((byte[])rm.GetObject("Produire.File, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
        assemblies[asm.FullName] = asm;
        asm=Assembly.Load((byte[])rm.GetObject("Produire.PGraphics, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
        assemblies[asm.FullName] = asm;
        asm=Assembly.Load((byte[])rm.GetObject("Produire.WMP, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
        assemblies[asm.FullName] = asm;

        // Assembly Resolver 登録
        AppDomain.CurrentDomain.AssemblyResolve += Resolve;
    }

    /// <summary>
    /// Windows Forms needs a single-threaded COM apartment on the UI thread.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        // This must run before any control is created; calling it later throws
        // InvalidOperationException.
        Application.SetCompatibleTextRenderingDefault(false);

        MainClass main = new MainClass();
        main.RunCode(args);
    }
}
