/*
 * Generic wrapper over the local DataAccess store. Each method opens its own DataAccess in a using
 * block, performs one operation for type T and disposes it before returning, so no DataAccess
 * instance outlives a call.
 */
using System.Collections.Generic;
using TorvaRen.SYDALOR.Data;
using System.Linq;

namespace TorvaRen.SYDALOR.Services
{
    public class DataService
    {
        /// <summary>
        /// Returns the same model reference that was passed in, after da.Insert has run on it.
        /// </summary>
        public T Insert<T>(T model)
        {
            using (DataAccess da = new DataAccess())
            {
                da.Insert(model);
                return model;
            }
        }

        public void Update<T>(T model)
        {
            using (DataAccess da = new DataAccess())
            {
                da.Update(model);
            }
        }

        public void Delete<T>(T model)
        {
            using (DataAccess da = new DataAccess())
            {
                da.Delete(model);
            }
        }

        public void DeleteAll<T>()
        {
            using (DataAccess da = new DataAccess())
            {
                da.DeleteAll<T>();
            }
        }

        /// <summary>
        /// Runs DeleteAll and then Insert on one DataAccess instance, in that order. The model is
        /// added only after the existing rows of T have been removed.
        /// </summary>
        public void DeleteAllAndInsert<T>(T model)
        {
            using (DataAccess da = new DataAccess())
            {
                da.DeleteAll<T>();

                da.Insert(model);
            }
        }

        /// <summary>
        /// ToList reads all rows while DataAccess is still open, so the returned list does not
        /// depend on it after disposal.
        /// </summary>
        public List<T> Select<T>() where T : new()
        {
            using (DataAccess da = new DataAccess())
            {
                return da.GetList<T>().ToList();
            }
        }

        public T First<T>() where T : new()
        {
            using (DataAccess da = new DataAccess())
            {
                return da.First<T>();
            }
        }

        /// <summary>
        /// Two overloads let a primary key be looked up either as an int or as a string.
        /// </summary>
        public T Find<T>(int pk) where T : new()
        {
            using (DataAccess da = new DataAccess())
            {
                return da.Find<T>(pk);
            }
        }

        public T Find<T>(string pk) where T : new()
        {
            using (DataAccess da = new DataAccess())
            {
                return da.Find<T>(pk);
            }
        }
    }
}
