using System.Windows;

namespace CATOLauncher {
    public partial class App : Application {
        
    }
}
