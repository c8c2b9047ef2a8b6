/*
 * Renders the component's default view, passing the given Brick list through unchanged as its
 * model.
 */
using Microsoft.AspNetCore.Mvc;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.ViewComponent;

public class ShowScriptViewComponent : Microsoft.AspNetCore.Mvc.ViewComponent
{
    public async Task<IViewComponentResult> InvokeAsync(List<Brick> Bricks)
    {
        return View(Bricks);
    }

}
