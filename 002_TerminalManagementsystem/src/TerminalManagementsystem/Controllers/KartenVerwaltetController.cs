/*
 * Part of an MVC controller that only authenticated users can reach; it keeps the injected
 * database context and configuration and looks up a user's granted functions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Authorization;

namespace TerminalManagementsystem.Controllers
{
    [Authorize]
    public partial class KartenVerwaltetController : Controller
    {
        private readonly TMSContext _context;
        private IConfiguration _configuration;


        public KartenVerwaltetController(TMSContext context, IConfiguration configuration)
        {
            _context = context;
            _configuration = configuration;


        }

        /// <summary>
        /// Creates a new MasterData over the shared context on each call and returns whatever list
        /// getGrantedFunctionList yields for the given user.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string user)
        {

            MasterData master = new MasterData(_context);
            List<string> result = await master.getGrantedFunctionList(user);
            return result;

        }
    }
}
