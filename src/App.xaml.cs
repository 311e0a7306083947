using System.Windows;

namespace ApplyPatchToYMM3
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
    }
}
