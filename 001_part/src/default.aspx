<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="default.aspx.cs" Inherits="进销存高级版._Default" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>进销存 - 登录</title>
    <link rel="stylesheet" type="text/css" href="css/style.css" />
    <script type="text/javascript" src="js/jquery.js"></script>
    <script type="text/javascript" src="js/common.js"></script>
</head>
<body class="login">
    <form id="form1" runat="server" onsubmit="return false;">
    <div class="loginBox">
        <h1>进销存管理系统 登录</h1>
        <table>
            <tr>
                <td>账号：</td>
                <td><asp:TextBox ID="tb_user" runat="server" autocomplete="username"></asp:TextBox></td>
            </tr>
            <tr>
                <td>密码：</td>
                <td><asp:TextBox ID="tb_pwd" runat="server" TextMode="Password" autocomplete="current-password"></asp:TextBox></td>
            </tr>
            <tr <asp:Literal ID="l_vry" runat="server"></asp:Literal>>
                <td>验证码：</td>
                <td>
                    <asp:TextBox ID="tb_vry" runat="server" Width="70px" autocomplete="off"></asp:TextBox>
                    <img src="vryImg.aspx" class="vry" alt="验证码" title="看不清？点击换一张" onclick="this.src='vryImg.aspx?'+Math.random();" />
                </td>
            </tr>
            <tr>
                <td></td>
                <td>
                    <input type="hidden" id="dog" value="" />
                    <input type="button" id="btnLogin" class="button" value="登 录" onclick="login();" />
                </td>
            </tr>
        </table>
    </div>
    </form>
    <script type="text/javascript">
        // the dongle string, when there is one, is handed over as default.aspx?dogStr=...; getdog.aspx fills #dog
        var dogStr = (/[?&]dogStr=([^&]*)/.exec(location.search) || [])[1] || '';
        runScript('plugins/getdog.aspx', { dogStr: decodeURIComponent(dogStr) });

        function login() {
            var user = $('#tb_user').val(), pwd = $('#tb_pwd').val();
            if (user === '') { Dialog.alert('请输入账号!'); return; }
            runScript('default.aspx', { type: 'login', user: user, pwd: pwd, dog: $('#dog').val(), vry: $('#tb_vry').val() });
        }
        $('#tb_user, #tb_pwd, #tb_vry').keydown(function (e) { if (e.keyCode === 13) { login(); return false; } });
        $('#tb_user').focus();
    </script>
</body>
</html>
