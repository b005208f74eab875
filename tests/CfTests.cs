using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Primary.Models;
using Primary.ViewModels.CF;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The role permission setting window's save rule (Primary.ViewModels.CF.SettingPermissionsViewModel):
    /// the ticked permissions of every group go back as one comma-joined text.
    /// The view model's constructor names WPF types, so the instance is made without it.
    /// </summary>
    public class RolePermissionSettingTests
    {
        // The module map is static and PermissionListUtilTests sets it too, so the groups are built
        // here as GetAllpermissionDic returns them instead of racing it.
        private static SettingPermissionsViewModel Load(params (string group, string name, bool ticked)[] permissions)
        {
            var vm = (SettingPermissionsViewModel)RuntimeHelpers.GetUninitializedObject(typeof(SettingPermissionsViewModel));
            var data = new Dictionary<string, ObservableCollection<Permission>>();
            foreach (var p in permissions)
            {
                if (!data.ContainsKey(p.group))
                {
                    data[p.group] = new ObservableCollection<Permission>();
                }
                data[p.group].Add(new Permission { Name = p.name, IsSelected = p.ticked });
            }
            vm.Data = data;
            return vm;
        }

        private static object Call(SettingPermissionsViewModel vm, string method, params object[] args)
        {
            return typeof(SettingPermissionsViewModel).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, args);
        }

        [Fact]
        public void TickedPermissionsAreSavedCommaJoinedInGroupOrder()
        {
            var vm = Load(("库房管理", "W_Inbound", false), ("库房管理", "W_Outbound", true),
                          ("财务管理", "R_Bill", true), ("财务管理", "W_Bill", false));
            vm.Data["财务管理"][1].IsSelected = true;
            Assert.Equal("W_Outbound,R_Bill,W_Bill", Call(vm, "GetPermission"));
        }

        [Fact]
        public void NothingTickedSavesAnEmptyPermission()
        {
            var vm = Load(("库房管理", "W_Inbound", false));
            Assert.Equal("", Call(vm, "GetPermission"));
        }
    }
}
