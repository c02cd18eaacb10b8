using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using TorvaRen.SYDALOR.Models;

namespace TorvaRen.SYDALOR.Data
{
    /// <summary>
    /// One connection to the local SQLite-net store. The file lives in the app's local data
    /// folder (Environment.SpecialFolder.LocalApplicationData) and the five local tables are
    /// created up front, so reading or emptying a table that was never written works.
    /// </summary>
    public class DataAccess : IDisposable
    {
        public const string cnNombreBaseDatos = "TorvaRen.SYDALOR.db3";

        private readonly SQLiteConnection connection;

        public DataAccess()
        {
            // Create: the folder is made when it does not exist yet.
            string carpeta = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

            connection = new SQLiteConnection(Path.Combine(carpeta, cnNombreBaseDatos));
            connection.CreateTable<User>();
            connection.CreateTable<UserEmpresas>();
            connection.CreateTable<UserPantallas>();
            connection.CreateTable<ParametrosGlobales>();
            connection.CreateTable<Configuracion>();
        }

        public void Insert<T>(T model)
        {
            connection.Insert(model);
        }

        public void Update<T>(T model)
        {
            connection.Update(model);
        }

        public void Delete<T>(T model)
        {
            connection.Delete(model);
        }

        public void DeleteAll<T>()
        {
            connection.DeleteAll<T>();
        }

        public IEnumerable<T> GetList<T>() where T : new()
        {
            return connection.Table<T>();
        }

        /// <summary>
        /// Null when the table is empty.
        /// </summary>
        public T First<T>() where T : new()
        {
            return connection.Table<T>().FirstOrDefault();
        }

        /// <summary>
        /// Null when no row has that primary key.
        /// </summary>
        public T Find<T>(int pk) where T : new()
        {
            return connection.Find<T>(pk);
        }

        public T Find<T>(string pk) where T : new()
        {
            return connection.Find<T>(pk);
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
