// Stand-in for the dashboard host program's SDK interfaces, attributes and install types.
using System;
using System.Collections.Generic;
using System.Net;

namespace GameReaderCommon
{
    public interface IUDPForward
    {
        List<IPEndPoint> UDPForwardTargets { get; set; }
    }

    public interface IUDPGame
    {
        int UDPPort { get; set; }

        List<IPEndPoint> UDPForwardTargets { get; set; }
    }

    public interface IGameManager
    {
    }

    public interface ICarManager
    {
    }

    /// <summary>
    /// Marks a value the game does not provide.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class NotAvailableAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the installer type the host creates for a game manager.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GameInstallManagerAttribute : Attribute
    {
        public GameInstallManagerAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    public enum GameInstallStatus
    {
        Unknown,
        NotInstalled,
        Installed,
        ConfigurationError
    }

    public interface IGameInstallManager
    {
        GameInstallStatus GetInstallStatus();

        bool ConfigureGame();
    }

    public abstract class GameInstallManagerBase
    {
        /// <summary>
        /// The UDP port the host is set to listen on.
        /// </summary>
        public int UDPPort { get; set; }
    }
}
