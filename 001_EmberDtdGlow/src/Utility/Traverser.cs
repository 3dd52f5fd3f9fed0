namespace Ember.Dtd.Glow.Utility
{
    /// <summary>
    /// Walks a GLOW tree depth-first and calls one overridable method per element.
    /// </summary>
    /// <remarks>
    /// The elements a root holds, or a bare element given to <see cref="Walk"/>, are visited with a
    /// <c>null</c> parent. After an element is visited, its children are visited between
    /// <see cref="BeginVisitChildren"/> and <see cref="EndVisitChildren"/>, each with that element
    /// as parent. The children of such a top-level element are further bracketed by
    /// <see cref="BeginTransaction"/> and <see cref="EndTransaction"/>, so one transaction spans
    /// everything below one top-level element. A template's element is not walked.
    /// </remarks>
    public abstract class Traverser
    {
        /// <summary>
        /// Visits <paramref name="root"/> and all of its descendants.
        /// </summary>
        /// <param name="root">A root (element collection, stream collection or invocation result), or a single element.</param>
        public void Walk(Element root)
        {
            root.Accept(new Dispatcher(this), null);
        }

        protected virtual void Visit(ElementWithChildren parent, Node entity)
        {
        }

        protected virtual void Visit(ElementWithChildren parent, Parameter entity)
        {
        }

        protected virtual void Visit(ElementWithChildren parent, Matrix entity)
        {
        }

        protected virtual void Visit(ElementWithChildren parent, Function entity)
        {
        }

        protected virtual void Visit(ElementWithChildren parent, Template entity)
        {
        }

        protected virtual void Visit(ElementWithChildren parent, Command entity)
        {
        }

        protected virtual void Visit(StreamCollection entity)
        {
        }

        protected virtual void Visit(InvocationResult entity)
        {
        }

        protected virtual void BeginVisitChildren(ElementWithChildren parent)
        {
        }

        protected virtual void EndVisitChildren(ElementWithChildren parent)
        {
        }

        protected virtual void BeginTransaction(ElementWithChildren parent)
        {
        }

        protected virtual void EndTransaction(ElementWithChildren parent)
        {
        }

        private void VisitChildren(ElementWithChildren element, ElementWithChildren parent, Dispatcher dispatcher)
        {
            if (element.Children.Count == 0) return;

            // Only a top-level element opens a transaction; its descendants share it.
            var isTransaction = parent == null;

            BeginVisitChildren(element);
            if (isTransaction) BeginTransaction(element);

            foreach (var child in element.Children)
                child.Accept(dispatcher, element);

            if (isTransaction) EndTransaction(element);
            EndVisitChildren(element);
        }

        /// <summary>
        /// Sends each element to the matching Visit overload; the state is the element's parent.
        /// </summary>
        private sealed class Dispatcher : IElementVisitor<ElementWithChildren, bool>
        {
            private readonly Traverser _traverser;

            public Dispatcher(Traverser traverser)
            {
                _traverser = traverser;
            }

            public bool Visit(ElementCollection element, ElementWithChildren state)
            {
                if (element.Elements != null)
                {
                    foreach (var child in element.Elements)
                        child.Accept(this, state);
                }

                return true;
            }

            public bool Visit(InvocationResult element, ElementWithChildren state)
            {
                _traverser.Visit(element);
                return true;
            }

            public bool Visit(StreamCollection element, ElementWithChildren state)
            {
                _traverser.Visit(element);
                return true;
            }

            public bool Visit(Node element, ElementWithChildren state)
            {
                _traverser.Visit(state, element);
                _traverser.VisitChildren(element, state, this);
                return true;
            }

            public bool Visit(Parameter element, ElementWithChildren state)
            {
                _traverser.Visit(state, element);
                _traverser.VisitChildren(element, state, this);
                return true;
            }

            public bool Visit(Function element, ElementWithChildren state)
            {
                _traverser.Visit(state, element);
                _traverser.VisitChildren(element, state, this);
                return true;
            }

            public bool Visit(Matrix element, ElementWithChildren state)
            {
                _traverser.Visit(state, element);
                _traverser.VisitChildren(element, state, this);
                return true;
            }

            public bool Visit(Template element, ElementWithChildren state)
            {
                _traverser.Visit(state, element);
                _traverser.VisitChildren(element, state, this);
                return true;
            }

            public bool Visit(Command element, ElementWithChildren state)
            {
                _traverser.Visit(state, element);
                return true;
            }
        }
    }
}
