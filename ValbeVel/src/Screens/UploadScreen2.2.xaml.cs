using System.Net.Http;
using System.Net.Http.Headers;
using Acr.UserDialogs;
using Octane.Xamarin.Forms.VideoPlayer;
using ValbeVel.Entity;
using ValbeVel.Association;
using Newtonsoft.Json;
using ValbeVel.Utilities;
using ValbeVel.QuizExchange.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel.Screens
{
    public partial class UploadScreen2 : ContentPage
    {
    }
}
