/*
 * Base types for bindable SQLite models. BindableBase raises PropertyChanged only when a value
 * really changes. ModelBase adds a string primary key and a selection flag that SQLite ignores.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;

namespace ZenraTro.Models
{
    public abstract class ModelBase : BindableBase
    {
        private string _id;
        [PrimaryKey, Unique]
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        private bool _isSelected = false;
        [Ignore]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }


    }

    public abstract class BindableBase : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compares with object.Equals, so an equal value returns false and raises no event;
        /// CallerMemberName supplies the calling property's name. Example: setting Id from "a" to
        /// "a" again returns false.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (object.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
