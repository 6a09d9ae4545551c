using System.Windows;

namespace CATOLauncher {
    public class App : Application {
        
    }
}
