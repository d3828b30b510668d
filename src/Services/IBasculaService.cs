/*
 * Async scale contract: connect by model name, disconnect, expose connection state, and raise
 * decimal weights and status text as events.
 */
using System;
using System.Threading.Tasks;

namespace MauiApp6.Services
{
    public interface IBasculaService
    {
        bool EstaConectada { get; }
        event EventHandler<decimal> PesoRecibido;
        event EventHandler<string> EstadoCambiado;

        Task ConectarAsync(string nombreModelo);
        Task DesconectarAsync();
    }
}
