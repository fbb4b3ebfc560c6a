namespace Seagull.Wpf.Mvvm
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using Caliburn.Micro;

    /// <summary>
    /// View models kept in step with a source collection of models: one view model (made by the factory) per model, in
    /// the source's order. Indexing by a model gives its view model, and by a view model gives its model.
    /// </summary>
    public class LinkedBindableCollection<TViewModel, TModel> : BindableCollection<TViewModel>
        where TViewModel : class
        where TModel : class
    {
        private readonly Func<TModel, TViewModel> _factory;
        private readonly Dictionary<TModel, TViewModel> _viewModels = new Dictionary<TModel, TViewModel>();
        private BindableCollection<TModel> _source;

        public LinkedBindableCollection(BindableCollection<TModel> source, Func<TModel, TViewModel> factory)
        {
            _factory = factory;
            Source = source;
        }

        public BindableCollection<TModel> Source
        {
            get { return _source; }
            set
            {
                if (_source != null)
                    _source.CollectionChanged -= OnSourceChanged;
                _source = value;
                if (_source != null)
                    _source.CollectionChanged += OnSourceChanged;
                Synchronize();
            }
        }

        public TViewModel this[TModel model]
        {
            get
            {
                TViewModel viewModel;
                return model != null && _viewModels.TryGetValue(model, out viewModel) ? viewModel : null;
            }
        }

        public TModel this[TViewModel viewModel]
        {
            get { return viewModel == null ? null : _viewModels.FirstOrDefault(p => ReferenceEquals(p.Value, viewModel)).Key; }
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Synchronize();
        }

        private void Synchronize()
        {
            var models = _source == null ? new List<TModel>() : _source.ToList();
            foreach (var gone in _viewModels.Keys.Except(models).ToList())
                _viewModels.Remove(gone);
            var wanted = models.Select(m =>
            {
                TViewModel viewModel;
                if (!_viewModels.TryGetValue(m, out viewModel))
                    _viewModels[m] = viewModel = _factory(m);
                return viewModel;
            }).ToList();
            if (wanted.SequenceEqual(this))
                return;
            IsNotifying = false;
            Clear();
            foreach (var viewModel in wanted)
                Add(viewModel);
            IsNotifying = true;
            Refresh();
        }
    }
}
