/*
 * Holds localised strings as key/value items and turns them into XML and back with
 * DataContractSerializer. Items is a BindingList and each item raises PropertyChanged, so bound
 * views see added items and edited keys or values. The indexer treats null and empty keys as
 * equal. Reading a missing key gives "", and writing one appends a new item.
 */
using Expand.Extensions;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Expand.Data
{
    [DataContract()]
    public class LocalisationInfo
    {
        /// <summary>
        /// DataContractSerializer does not run field initialisers when reading, so after FromXML
        /// this list is whatever the XML supplied.
        /// </summary>
        BindingList<LocalisationItemInfo> _items = new BindingList<LocalisationItemInfo>();

        public LocalisationInfo()
        {
        }

        [DataMember()]
        public BindingList<LocalisationItemInfo> Items
        {
            get { return _items; }
            set { _items = value; }
        }
        public string this[string key]
        {
            get
            {
                LocalisationItemInfo result = this.Items.Where(o => (o.Key ?? "") == (key ?? "")).FirstOrDefault();
                if (result != null)
                {
                    return result.Value;
                }
                // A missing key and an empty value both come back as "", so callers cannot tell
                // them apart here.
                return "";
            }
            set
            {
                // With duplicate keys, only the first match is read or updated.
                LocalisationItemInfo item = this.Items.Where(o => (o.Key ?? "") == (key ?? "")).FirstOrDefault();
                if (item != null)
                {
                    item.Value = value;
                }
                else
                {
                    this.Items.Add(new LocalisationItemInfo() { Key = key, Value = value });
                }
            }
        }
        /// <summary>
        /// Null or empty XML gives an empty instance. Malformed XML makes ReadObject throw.
        /// </summary>
        public static LocalisationInfo FromXML(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return new LocalisationInfo();
            }
            else
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(LocalisationInfo));
                using (MemoryStream Stream = xml.AsStream())
                {
                    return (LocalisationInfo)serializer.ReadObject(Stream);
                }
            }
        }
        public string GetXML()
        {
            DataContractSerializer serializer = new DataContractSerializer(this.GetType());
            using (MemoryStream Stream = new MemoryStream())
            {
                serializer.WriteObject(Stream, this);
                // The stream is rewound after writing so the reader starts from the first byte.
                Stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(Stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }

    [DataContract()]
    public class LocalisationItemInfo : INotifyPropertyChanged
    {
        string _value;
        string _key;

        public LocalisationItemInfo()
        {

        }

        [DataMember()]
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                this.OnChanged("Key");
            }
        }

        [DataMember()]
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                this.OnChanged("Value");
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the property's name, so handlers can tell a Key change from
        /// a Value change.
        /// </summary>
        private void OnChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
