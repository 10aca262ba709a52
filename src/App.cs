using Xamarin.Forms;

namespace TelviRa
{
    public class App : Application
    {
        /// <summary>
        /// The optional Url is passed straight to MainPage, which appends it as the url query
        /// parameter of the start page.
        /// </summary>
        public App(string Url = "")
        {
            MainPage = new MainPage(Url);
        }
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
