/*
 * A tree node view that holds its outgoing branches and its single incoming ParentBranch; the
 * container fills both when it creates branches. Setup empties Branches, and Initialize is an
 * empty hook run after linking.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PC.UI
{
    public class PCUITreeNode : PCUIView
    {
        [SerializeField]
        public List<PCUITreeBranch> Branches = new List<PCUITreeBranch>();
        [SerializeField]
        public PCUITreeBranch ParentBranch;
        
        [SerializeField] 
        protected UnityEvent EventPointerEnter;
        [SerializeField]
        protected UnityEvent EventPointerExit;
        
        public virtual void Initialize()
        {
            
        }

        public virtual void Setup()
        {
            Clear();
        }

        public void Clear()
        {
            Branches.Clear();
        }
    }
}
