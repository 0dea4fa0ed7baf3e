/*
 * Sends the user's availability to the API for the vehicle marked active and reduces the outcome
 * to one success flag.
 */
using System;
using System.Threading.Tasks;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ValleTo.Views.LoginAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        async Task<bool> UpdateDisponibilidad(bool disponibility)
        {
            try
            {
                var Transaction = await ApiCalls.UpdateDisponibility(disponibility, DataApplication.DataUser.Vehiculos.Find(x=>x.activo).ID);
                // True only when the call succeeded and its returned result is also true.
                return Transaction.IsSuccess() && Transaction.Result.Result;
            }
            catch (Exception)
            {
                // Any exception, from the call or the vehicle lookup, gives false instead of
                // propagating.
                return false;
            }

        }
    }
}
