using Microsoft.AspNetCore.Mvc;

namespace TerminalManagementsystem.Controllers
{
    public partial class MonitoringController: Controller
    {
    }
}
