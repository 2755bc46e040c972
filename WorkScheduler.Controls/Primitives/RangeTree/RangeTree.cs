using System;
using System.Collections.Generic;
using System.Windows;

namespace WorkScheduler.Controls.Primitives.RangeTree {
    /// <summary>
    /// Дерево диапазонов
    /// </summary>
    class RangeTree<T> : IRangeStrategy<T> where T : IRangeValue {

        #region Properties
        /// <summary>
        /// Index
        /// </summary>
        Dictionary<UIElement, RangeNode<T>> _dataIndex;

        /// <summary>
        /// Root nodes
        /// </summary>
        RangeList<T, RangeNode<T>> _rootNodes;
        #endregion


        #region Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="from"></param>
        /// <param name="till"></param>
        public RangeTree(DateTime from, DateTime till) {
            _dataIndex = new Dictionary<UIElement, RangeNode<T>>();
            _rootNodes = new RangeList<T, RangeNode<T>>();
        }

        /// <summary>
        /// Add Node
        /// </summary>
        /// <param name="from"></param>
        /// <param name="till"></param>
        /// <param name="data"></param>
        public void AddNode(T from, T till, UIElement data) {
            // Adding the same element again first drops its earlier index entry.
            if(_dataIndex.ContainsKey(data)) {
                _dataIndex.Remove(data);
            }
            var node = new RangeNode<T>(from, till, data);
            _dataIndex[data] = node;
            // The node is placed under an intersecting root, or a new root is created for it.
            FindParentNode(node);
        }

        /// <summary>
        /// Find parent node, create root node if nothing intersects
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        RangeNode<T> FindParentNode(RangeNode<T> node) {
            // A new root copies the node's bounds, carries no element, and is keyed by its start.
            var parent = _rootNodes.IntersectNode(node);
            if(parent == null) {
                var root = new RangeNode<T>(node.From, node.Till, null);
                _rootNodes.Add(root.From, root);
                return root;
            }
            return parent;
        }
        #endregion
    }
}
