/*
 * Connection contract with start, stop and a connected flag; weights arrive as strings, not
 * numbers.
 */
using System;

namespace MauiApp6.Services
{
    public interface IMary3WService
    {
        event EventHandler<string> OnPesoRecibido;
        event EventHandler<bool> OnConexionCambiada;
        bool EstaConectada { get; }
        void IniciarConexion();
        void DetenerConexion();
    }
}
