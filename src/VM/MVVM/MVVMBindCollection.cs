using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Zenject;

namespace VM.MVVM
{
    /// <summary>
    /// Shows a collection of the view model as one element per item: a copy of the element prefab
    /// under the root whose view model is set to the item. Copies are kept for reuse; those past
    /// the items are hidden.
    /// </summary>
    public class MVVMBindCollection : MVVMBindAbstract
    {
        [SerializeField] private MVVMViewModel ElementPrefab;
        [SerializeField] private Transform Root;

        [Inject] private GenericMonoFactory Factory;

        private readonly List<MVVMViewModel> Elements = new List<MVVMViewModel>();

        protected override bool CheckPropertyCondition(PropertyInfo propertyInfo) =>
            typeof(IEnumerable).IsAssignableFrom(propertyInfo.PropertyType) && propertyInfo.PropertyType != typeof(string);

        protected override void OnViewModelChanged()
        {
            var items = ViewModelPropertyInfo.GetValue(ViewModel) as IEnumerable;
            int count = 0;
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (count == Elements.Count)
                    {
                        Elements.Add(Factory.Create(ElementPrefab, Root ? Root : transform));
                    }
                    var element = Elements[count++];
                    element.gameObject.SetActive(true);
                    element.SetModel(item);
                }
            }
            for (int i = count; i < Elements.Count; i++)
            {
                Elements[i].gameObject.SetActive(false);
            }
        }
    }
}
