/*
 * The base of the editors and of Core: tells the bound windows that a property changed.
 */
using System.ComponentModel;

namespace thrtsMapEditor.CM
{
    class PropertyChangedClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
