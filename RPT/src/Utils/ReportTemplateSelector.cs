/*
 * Picks a DataTemplate for a ReportVariable by the resource key equal to its InputType, searched
 * from the container upward; any mismatch returns null, which leaves WPF's default template
 * choice.
 */
using RPT.Models;
using System.Windows;
using System.Windows.Controls;

namespace RPT.Utils
{
    /// <summary>
    /// 按变量类型 动态变换DataTemplate模板
    /// </summary>
    public class ReportTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement ele = container as FrameworkElement;
            ReportVariable var = item as ReportVariable;
            DataTemplate tpl = null;
            if (var != null && ele != null)
            {
                tpl = ele.TryFindResource(var.InputType) as DataTemplate;
            }
            
            return tpl;
        }
    }
}
