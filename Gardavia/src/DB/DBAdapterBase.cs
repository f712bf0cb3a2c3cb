/*
 * Holds a DbDataAdapter and exposes the command text of its select, insert, update and delete
 * commands as string properties. Every SQL getter and setter first calls Throw_IfDBAdapterIsNull,
 * so DBAdapter must be assigned before any SQL text is read or written. The setters write only
 * when the new value differs from the current one.
 */
using Gardavia.Utils;
using System;
using System.Data.Common;

namespace Gardavia.DB
{
    public abstract class DBAdapterBase
    {
        /// <summary>
        /// Backing field for DBAdapter, used by all four SQL properties; subclasses can read it
        /// directly without going through the null guard.
        /// </summary>
        protected DbDataAdapter DBAdapter_m;
        public virtual DbDataAdapter DBAdapter
        {
            get => DBAdapter_m;
            set
            {
                // The field is replaced only when Util.IsEquals reports that the new adapter
                // differs from the one held.
                if (!Util.IsEquals(value, DBAdapter_m))
                {
                    DBAdapter_m = value;
                }
            }
        }

        public virtual string SelectSql
        {
            get
            {
                Throw_IfDBAdapterIsNull();
                // Only the adapter itself is checked for null; its SelectCommand is dereferenced
                // directly.
                return DBAdapter_m.SelectCommand.CommandText;
            }
            set
            {
                Throw_IfDBAdapterIsNull();
                // The string != operator compares by value, so assigning identical text leaves the
                // command untouched.
                if (value != DBAdapter_m.SelectCommand.CommandText)
                {
                    DBAdapter_m.SelectCommand.CommandText = value;
                }
            }
        }

        public virtual string InsertSql
        {
            get
            {
                Throw_IfDBAdapterIsNull();
                return DBAdapter_m.InsertCommand.CommandText;
            }
            set
            {
                Throw_IfDBAdapterIsNull();
                if (value != DBAdapter_m.InsertCommand.CommandText)
                {
                    DBAdapter_m.InsertCommand.CommandText = value;
                }
            }
        }

        public virtual string UpdateSql
        {
            get
            {
                Throw_IfDBAdapterIsNull();
                return DBAdapter_m.UpdateCommand.CommandText;
            }
            set
            {
                Throw_IfDBAdapterIsNull();
                if (value != DBAdapter_m.UpdateCommand.CommandText)
                {
                    DBAdapter_m.UpdateCommand.CommandText = value;
                }
            }
        }

        public virtual string DeleteSql
        {
            get
            {
                Throw_IfDBAdapterIsNull();
                return DBAdapter_m.DeleteCommand.CommandText;
            }
            set
            {
                Throw_IfDBAdapterIsNull();
                if (value != DBAdapter_m.DeleteCommand.CommandText)
                {
                    DBAdapter_m.DeleteCommand.CommandText = value;
                }
            }
        }

        /// <summary>
        /// Guard shared by the SQL properties; its message asks the caller to set DBAdapter first.
        /// </summary>
        protected virtual void Throw_IfDBAdapterIsNull()
        {
            if (DBAdapter_m == null)
            {
                throw new NullReferenceException("属性：DBAdapter 为 null,请先设置其值！");
            }
        }
    }
}
