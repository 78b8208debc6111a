/*
 * Ties the web application's start and end events to InitializeComponents.Startup and Shutdown,
 * configuring the container and releasing it.
 */
using System;

namespace Autodesk.Social.Files.Services
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            InitializeComponents.Startup();
        }

        protected void Application_End(object sender, EventArgs e)
        {
            InitializeComponents.Shutdown();
        }
    }
}
