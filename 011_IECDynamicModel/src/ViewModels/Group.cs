/*
 * Tree node without a model that carries only a fixed description text.
 */
using Cymemex.Common.Infrastructure.Wpf;

namespace IECDynamicModel.ViewModels
{
    public class Group: CustomViewModelBase
    {
        public Group(string desc)
        {
            this.Desc = desc;
        }
        public string Desc { get;}
    }
}
