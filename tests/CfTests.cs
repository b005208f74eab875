using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Primary.Utils.PermissionListUtils;
using Primary.ViewModels.CF;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The role permission setting window's rules (Primary.ViewModels.CF.SettingPermissionsViewModel):
    /// the role's stored permission text laid over the module map, and the ticked names saved back.
    /// The view model's constructor names WPF types, so the instance is made without it.
    /// </summary>
    public class RolePermissionSettingTests
    {
        private static SettingPermissionsViewModel Load(string permission)
        {
            PermissionListUtil.InitPermissionListMap(new Dictionary<string, object>
            {
                { "库房管理", new List<string> { "W_Inbound", "W_Outbound" } },
                { "财务管理", "R_Bill,W_Bill" },
            });
            var vm = (SettingPermissionsViewModel)RuntimeHelpers.GetUninitializedObject(typeof(SettingPermissionsViewModel));
            Call(vm, "AnalysisData", permission);
            return vm;
        }

        private static object Call(SettingPermissionsViewModel vm, string method, params object[] args)
        {
            return typeof(SettingPermissionsViewModel).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, args);
        }

        [Fact]
        public void StoredPermissionsAreTickedAndSavedBackInGroupOrder()
        {
            var vm = Load("R_Bill, W_Outbound");
            Assert.False(vm.Data["库房管理"][0].IsSelected);
            Assert.True(vm.Data["库房管理"][1].IsSelected);
            Assert.True(vm.Data["财务管理"][0].IsSelected);

            vm.Data["财务管理"][1].IsSelected = true;
            Assert.Equal("W_Outbound,R_Bill,W_Bill", Call(vm, "GetPermission"));
        }

        [Fact]
        public void NothingTickedSavesAnEmptyPermission()
        {
            var vm = Load("");
            Assert.Equal("", Call(vm, "GetPermission"));
        }
    }
}
