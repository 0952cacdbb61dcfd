-- Schema and start-up data of the application database rjkdatabase (T-SQL).
-- Run it once in an empty database, e.g. one created with collation Chinese_PRC_CI_AS.
-- Sign-in: account admin, password admin (group 1, which holds every permission).

create table config (
    id int identity(1,1) primary key,
    [公司名称] nvarchar(100),
    [登录验证码] bit not null default 0,
    [滚动公告] bit not null default 0,
    [滚动公告内容] nvarchar(max),
    [弹出公告] bit not null default 0,
    [弹出公告内容] nvarchar(max),
    [价格跟踪] bit not null default 0,
    [折扣跟踪] bit not null default 0,
    [仓库权限] bit not null default 0,
    [直接审核] bit not null default 0,
    [直接打印] bit not null default 0,
    [允许条形码重复] bit not null default 0,
    [允许编码重复] bit not null default 0,
    [库存报警] bit not null default 0,
    [超期往来账报警] bit not null default 0,
    [信用额度报警] bit not null default 0
);

create table users (
    id int identity(1,1) primary key,
    [账号] nvarchar(50) not null,
    [密码] nvarchar(50) not null default N'',
    [拼音码] nvarchar(50),
    [编码] nvarchar(50),
    [权限组] int,
    [所属部门] int,
    [出生日期] datetime,
    [性别] nvarchar(10),
    [证件号码] nvarchar(50),
    [移动电话] nvarchar(50),
    [固定电话] nvarchar(50),
    [联系地址] nvarchar(200),
    [备注] nvarchar(200),
    [允许登录] int not null default 1,
    [扩展1] nvarchar(100),
    [扩展2] nvarchar(100),
    [扩展3] nvarchar(100),
    [扩展4] nvarchar(100),
    [基本工资] money not null default 0,
    [Email] nvarchar(100),
    [QQ] nvarchar(50),
    [MSN] nvarchar(100),
    [加密狗] nvarchar(500) not null default N''
);

create table UserPowerGroup (
    id int identity(1,1) primary key,
    [GroupName] nvarchar(50),
    [caption] nvarchar(200)
);

create table UserPower (
    id int identity(1,1) primary key,
    [GroupID] int not null,
    [PowerContent] nvarchar(100) not null,
    [PowerID] int
);

create table PowerBaseGroup (
    id int identity(1,1) primary key,
    [PowerGroupName] nvarchar(50) not null,
    [uid] int not null default 0
);

create table PowerBase (
    id int identity(1,1) primary key,
    [PowerName] nvarchar(50) not null,
    [PowerGroupID] int not null,
    [index] int not null default 0
);

create table log (
    id int identity(1,1) primary key,
    [用户] nvarchar(50),
    [操作内容] nvarchar(500),
    [IP] nvarchar(50),
    [操作时间] datetime not null default (getdate())
);

create table TableSet (
    id int identity(1,1) primary key,
    [表名] nvarchar(50) not null,
    [字段名] nvarchar(50) not null,
    [显示名] nvarchar(50),
    [显示宽度] int not null default 100,
    [是否显示] bit not null default 1,
    [排序] int not null default 0,
    [允许修改] bit not null default 1
);

create table listSet (
    id int identity(1,1) primary key,
    [单据类型] nvarchar(20) not null,
    [单据标识] nvarchar(10),
    [分隔符1] nvarchar(5),
    [日期格式] nvarchar(20),
    [分隔符2] nvarchar(5),
    [流水号格式] int not null default 4,
    [流水号] int not null default 0,
    [流水号日期] datetime not null default (getdate()),
    [流水号清零方式] nvarchar(10) not null default N'day'
);

create table pagesSize (
    id int identity(1,1) primary key,
    [每页大小] int not null,
    [默认] bit not null default 0
);

create table template (
    id int identity(1,1) primary key,
    [单据类型] nvarchar(20) not null,
    [模板名称] nvarchar(50),
    [模板内容] nvarchar(max),
    [默认] bit not null default 0,
    [修改] bit not null default 1,
    [删除] bit not null default 1
);

create table department (
    id int identity(1,1) primary key,
    [全称] nvarchar(50),
    [拼音码] nvarchar(50),
    [编码] nvarchar(50),
    [负责人] nvarchar(50),
    [传真] nvarchar(50),
    [电话号码] nvarchar(50),
    [备注] nvarchar(200),
    [上级] int not null default 0
);

create table depotclass (
    id int identity(1,1) primary key,
    [全称] nvarchar(50),
    [拼音码] nvarchar(50),
    [编码] nvarchar(50),
    [上级] int not null default 0
);

create table depot (
    id int identity(1,1) primary key,
    [全称] nvarchar(50),
    [拼音码] nvarchar(50),
    [编码] nvarchar(50),
    [备注] nvarchar(200),
    [类别] int
);

create table depotManager (
    id int identity(1,1) primary key,
    [管理员] int not null,
    [仓库] int not null
);

create table productclass (
    id int identity(1,1) primary key,
    [全称] nvarchar(50),
    [拼音码] nvarchar(50),
    [编码] nvarchar(50),
    [上级] int not null default 0
);

create table unitbase (
    id int identity(1,1) primary key,
    [全称] nvarchar(50),
    [拼音码] nvarchar(50),
    [编码] nvarchar(50)
);

create table product (
    id int identity(1,1) primary key,
    [商品名称] nvarchar(100) not null,
    [拼音码] nvarchar(50),
    [商品类别] int,
    [积分系数] float default 0,
    [备注] nvarchar(200),
    [停用] bit not null default 0,
    [扩展1] nvarchar(100),
    [扩展2] nvarchar(100),
    [扩展3] nvarchar(100),
    [扩展4] nvarchar(100)
);

create table unit (
    id int identity(1,1) primary key,
    [UID] int not null,
    [默认单位] bit not null default 0,
    [单位名称] nvarchar(20),
    [换算比率] float not null default 1,
    [条形码] nvarchar(50),
    [编码] nvarchar(50),
    [规格] nvarchar(100),
    [零售价] float default 0,
    [会员价] float default 0,
    [最低售价] float default 0,
    [预设售价1] float default 0,
    [预设售价2] float default 0,
    [预设售价3] float default 0,
    [预设售价4] float default 0,
    [预设折扣1] float default 1,
    [预设折扣2] float default 1,
    [预设折扣3] float default 1,
    [预设折扣4] float default 1,
    [扩展1] nvarchar(100),
    [扩展2] nvarchar(100),
    [扩展3] nvarchar(100),
    [扩展4] nvarchar(100)
);

create table stock (
    id int identity(1,1) primary key,
    [商品ID] int not null,
    [仓库] int not null,
    [数量] float not null default 0,
    [历史数量] float not null default 0,
    [历史金额] float not null default 0
);

create table supplierclass (
    id int identity(1,1) primary key,
    [全称] nvarchar(50),
    [拼音码] nvarchar(50),
    [编码] nvarchar(50),
    [上级] int not null default 0
);

create table supplier (
    id int identity(1,1) primary key,
    [全称] nvarchar(100) not null,
    [拼音码] nvarchar(50),
    [编码] nvarchar(50),
    [类别] int,
    [银行账号] nvarchar(100),
    [联系人] nvarchar(50),
    [移动电话] nvarchar(50),
    [固定电话] nvarchar(50),
    [传真] nvarchar(50),
    [电子邮件] nvarchar(100),
    [邮政编码] nvarchar(20),
    [地址] nvarchar(200),
    [税号] nvarchar(50),
    [备注] nvarchar(200),
    [预设售价] nvarchar(20) not null default N'不使用',
    [预设折扣] nvarchar(20) not null default N'不使用',
    [期初应收款] money not null default 0,
    [期初应付款] money not null default 0,
    [应收信用额度] money not null default 0,
    [应付信用额度] money not null default 0,
    [累计应收款] float not null default 0,
    [累计应付款] float not null default 0,
    [默认收款期限] int not null default 0,
    [默认付款期限] int not null default 0,
    [扩展1] nvarchar(100),
    [扩展2] nvarchar(100),
    [扩展3] nvarchar(100),
    [扩展4] nvarchar(100)
);

create table bank (
    id int identity(1,1) primary key,
    [全称] nvarchar(50) not null,
    [拼音码] nvarchar(50),
    [编码] nvarchar(50),
    [金额] float not null default 0,
    [停用] bit not null default 0,
    [默认] bit not null default 0,
    [备注] nvarchar(200)
);

create table accountclass (
    id int identity(1,1) primary key,
    [全称] nvarchar(50) not null,
    [拼音码] nvarchar(50),
    [编码] nvarchar(50),
    [上级] int not null default 0,
    [删除] bit not null default 1,
    [修改] bit not null default 1
);

create table account (
    id int identity(1,1) primary key,
    [大类] nvarchar(10) not null,
    [账务类别] int not null,
    [银行账户] int,
    [操作用户] nvarchar(50),
    [操作时间] datetime not null default (getdate()),
    [金额] float not null default 0,
    [备注] nvarchar(200),
    [状态] int not null default 0,
    [单号] nvarchar(50),
    [欠款] bit not null default 0
);

create table expense (
    id int identity(1,1) primary key,
    [单号] nvarchar(50) not null,
    [类型] int not null default 1,
    [往来单位] int,
    [支付银行] int,
    [出货仓库] int,
    [制单人] int,
    [业务员] int,
    [收款日期] datetime not null default (getdate()),
    [制单时间] datetime not null default (getdate()),
    [成交金额] float not null default 0,
    [收款金额] float not null default 0,
    [整单折扣] float not null default 1,
    [补单] bit not null default 0,
    [状态] int not null default 0,
    [备注] nvarchar(200)
);

create table expenseDetail (
    id int identity(1,1) primary key,
    [单据编号] nvarchar(50) not null,
    [商品ID] int not null,
    [商品编码] nvarchar(50),
    [条形码] nvarchar(50),
    [商品名称] nvarchar(100),
    [规格] nvarchar(100),
    [单位比率] float not null default 1,
    [单价] float not null default 0,
    [数量] float not null default 0,
    [折扣率] float not null default 1,
    [折后单价] float not null default 0,
    [小计] float not null default 0,
    [备注] nvarchar(200)
);

create table receipts (
    id int identity(1,1) primary key,
    [单号] nvarchar(50) not null,
    [类型] int not null default 1,
    [往来单位] int,
    [支付银行] int,
    [入货仓库] int,
    [制单人] int,
    [业务员] int,
    [付款日期] datetime not null default (getdate()),
    [制单时间] datetime not null default (getdate()),
    [成交金额] float not null default 0,
    [付款金额] float not null default 0,
    [整单折扣] float not null default 1,
    [补单] bit not null default 0,
    [状态] int not null default 0,
    [备注] nvarchar(200)
);

create table receiptsDetail (
    id int identity(1,1) primary key,
    [单据编号] nvarchar(50) not null,
    [商品ID] int not null,
    [商品编码] nvarchar(50),
    [条形码] nvarchar(50),
    [商品名称] nvarchar(100),
    [规格] nvarchar(100),
    [单位比率] float not null default 1,
    [单价] float not null default 0,
    [数量] float not null default 0,
    [折扣率] float not null default 1,
    [折后单价] float not null default 0,
    [小计] float not null default 0,
    [备注] nvarchar(200)
);

create table flitting (
    id int identity(1,1) primary key,
    [单号] nvarchar(50) not null,
    [制单日期] datetime not null default (getdate()),
    [补单] bit not null default 0,
    [制单人] int,
    [业务员] int,
    [调出仓库] int,
    [调入仓库] int,
    [备注] nvarchar(200),
    [状态] int not null default 0
);

create table flittingDetail (
    id int identity(1,1) primary key,
    [单据编号] nvarchar(50) not null,
    [商品ID] int,
    [商品编码] nvarchar(50),
    [条形码] nvarchar(50),
    [商品名称] nvarchar(100),
    [规格] nvarchar(100),
    [单位比率] float not null default 1,
    [原成本价] float not null default 0,
    [调拨单价] float not null default 0,
    [数量] float not null default 0,
    [备注] nvarchar(200)
);

create table posm (
    id int identity(1,1) primary key,
    [POS机名称] nvarchar(50),
    [编码] nvarchar(50) not null,
    [密码] nvarchar(50),
    [拼音码] nvarchar(50),
    [出货仓库] int,
    [现金支付方式] int,
    [银行卡支付方式] int,
    [默认业务员] int,
    [打印方式] int not null default 0,
    [立即审核] bit not null default 0,
    [备注] nvarchar(200)
);

create table pos (
    id int identity(1,1) primary key,
    [单号] nvarchar(50) not null,
    [销售员] int,
    [销售金额] float not null default 0,
    [折扣] float not null default 1,
    [出货仓库] int,
    [会员] int,
    [状态] int not null default 0,
    [银行ID] int,
    [现金ID] int,
    [银行支付数] float not null default 0,
    [现金支付数] float not null default 0,
    [POS机ID] int,
    [销售时间] datetime not null default (getdate())
);

create table posDetail (
    id int identity(1,1) primary key,
    [单号] nvarchar(50) not null,
    [商品ID] int not null,
    [换算比率] float not null default 1,
    [条形码] nvarchar(50),
    [商品名称] nvarchar(100),
    [单位名称] nvarchar(20),
    [规格] nvarchar(100),
    [单价] float not null default 0,
    [数量] float not null default 0
);

create table buyHistory (
    id int identity(1,1) primary key,
    [商品ID] int not null,
    [单位] float not null default 1,
    [最近采购价] float not null default 0,
    [最近采购时间] datetime not null default (getdate()),
    [最高采购价] float not null default 0,
    [最高采购时间] datetime not null default (getdate()),
    [最低采购价] float not null default 0,
    [最低采购时间] datetime not null default (getdate())
);

create table history (
    id int identity(1,1) primary key,
    [商品ID] int not null,
    [来往单位ID] int not null,
    [单位] float not null default 1,
    [最近售价] float not null default 0,
    [最近售价时间] datetime not null default (getdate()),
    [最高售价] float not null default 0,
    [最高售价时间] datetime not null default (getdate()),
    [最低售价] float not null default 0,
    [最低售价时间] datetime not null default (getdate())
);

insert into config ([公司名称],[登录验证码],[滚动公告],[滚动公告内容],[弹出公告],[弹出公告内容],[价格跟踪],[折扣跟踪],[仓库权限],[直接审核],[直接打印],[允许条形码重复],[允许编码重复],[库存报警],[超期往来账报警],[信用额度报警])
values (N'示例商贸有限公司',0,0,N'欢迎使用进销存管理系统',0,N'欢迎使用进销存管理系统',1,1,0,0,0,0,0,1,0,0);

set identity_insert UserPowerGroup on;
insert into UserPowerGroup (id,[GroupName],[caption]) values
(1,N'系统管理员',N'拥有全部权限');
set identity_insert UserPowerGroup off;

set identity_insert department on;
insert into department (id,[全称],[拼音码],[编码],[上级]) values
(1,N'总经办',N'zjb',N'01',0);
set identity_insert department off;

set identity_insert users on;
insert into users (id,[账号],[密码],[拼音码],[编码],[权限组],[所属部门],[性别],[允许登录],[加密狗]) values
(1,N'admin',N'admin',N'admin',N'0001',1,1,N'男',1,N'');
set identity_insert users off;

set identity_insert PowerBaseGroup on;
insert into PowerBaseGroup (id,[PowerGroupName],[uid]) values
(1,N'采购管理',0),
(2,N'销售管理',0),
(3,N'库存管理',0),
(4,N'账务管理',0),
(5,N'基础资料',0),
(6,N'报表打印',0),
(7,N'系统设置',0),
(8,N'采购',1),
(9,N'采购退货',1),
(10,N'销售',2),
(11,N'销售退货',2),
(12,N'POS端销售',2),
(13,N'POS端管理',2),
(14,N'库存查询',3),
(15,N'库存调拨',3),
(16,N'库存报警',3),
(17,N'财务管理',4),
(18,N'财务类别管理',4),
(19,N'应收账务',4),
(20,N'银行管理',4),
(21,N'产品基本信息',5),
(22,N'产品类别管理',5),
(23,N'基本单位管理',5),
(24,N'来往单位管理',5),
(25,N'来往单位类别管理',5),
(26,N'仓库管理',5),
(27,N'仓库类别管理',5),
(28,N'部门管理',5),
(29,N'员工管理',5),
(30,N'每日经营状况',6),
(31,N'模板管理',6),
(32,N'系统参数设置',7),
(33,N'单据设置',7),
(34,N'权限组管理',7),
(35,N'数据库',7);
set identity_insert PowerBaseGroup off;

set identity_insert PowerBase on;
insert into PowerBase (id,[PowerName],[PowerGroupID],[index]) values
(1,N'查询',8,1),
(2,N'打印',8,5),
(3,N'导出Excel',8,6),
(4,N'查询',9,1),
(5,N'审核',9,2),
(6,N'作废',9,3),
(7,N'红冲',9,4),
(8,N'打印',9,5),
(9,N'导出Excel',9,6),
(10,N'查询',10,1),
(11,N'审核',10,2),
(12,N'作废',10,3),
(13,N'红冲',10,4),
(14,N'打印',10,5),
(15,N'导出Excel',10,6),
(16,N'查询',11,1),
(17,N'审核',11,2),
(18,N'作废',11,3),
(19,N'红冲',11,4),
(20,N'打印',11,5),
(21,N'导出Excel',11,6),
(22,N'查询',12,1),
(23,N'审核',12,2),
(24,N'作废',12,3),
(25,N'红冲',12,4),
(26,N'查询',13,1),
(27,N'查询',14,1),
(28,N'导出Excel',14,2),
(29,N'进货价',14,3),
(30,N'查询',15,1),
(31,N'开单',15,2),
(32,N'审核',15,3),
(33,N'作废',15,4),
(34,N'红冲',15,5),
(35,N'打印',15,6),
(36,N'查询',16,1),
(37,N'导出Excel',16,2),
(38,N'查询',17,1),
(39,N'添加',17,2),
(40,N'审核',17,3),
(41,N'作废',17,4),
(42,N'红冲',17,5),
(43,N'导出Excel',17,6),
(44,N'查询',18,1),
(45,N'修改',18,2),
(46,N'删除',18,3),
(47,N'查询',19,1),
(48,N'收款',19,2),
(49,N'添加',20,1),
(50,N'查询',21,1),
(51,N'删除',21,2),
(52,N'复制',21,3),
(53,N'查询',22,1),
(54,N'添加',22,2),
(55,N'修改',22,3),
(56,N'删除',22,4),
(57,N'查询',23,1),
(58,N'添加',23,2),
(59,N'删除',23,3),
(60,N'修改',24,1),
(61,N'导出Excel',24,2),
(62,N'查询',25,1),
(63,N'添加',25,2),
(64,N'删除',25,3),
(65,N'查询',26,1),
(66,N'添加',26,2),
(67,N'修改',26,3),
(68,N'删除',26,4),
(69,N'查询',27,1),
(70,N'添加',27,2),
(71,N'修改',27,3),
(72,N'删除',27,4),
(73,N'查询',28,1),
(74,N'添加',28,2),
(75,N'修改',28,3),
(76,N'删除',28,4),
(77,N'查询',29,1),
(78,N'修改',29,2),
(79,N'删除',29,3),
(80,N'导出Excel',29,4),
(81,N'查询',30,1),
(82,N'查询',31,1),
(83,N'添加',31,2),
(84,N'修改',31,3),
(85,N'删除',31,4),
(86,N'复制',31,5),
(87,N'修改',32,1),
(88,N'修改',33,1),
(89,N'查询',34,1),
(90,N'添加',34,2),
(91,N'修改',34,3),
(92,N'删除',34,4),
(93,N'清空数据库',35,1),
(94,N'审核',8,2),
(95,N'作废',8,3),
(96,N'红冲',8,4);
set identity_insert PowerBase off;

insert into UserPower ([GroupID],[PowerContent],[PowerID]) values
(1,N'采购-查询',1),
(1,N'采购-打印',2),
(1,N'采购-导出Excel',3),
(1,N'采购退货-查询',4),
(1,N'采购退货-审核',5),
(1,N'采购退货-作废',6),
(1,N'采购退货-红冲',7),
(1,N'采购退货-打印',8),
(1,N'采购退货-导出Excel',9),
(1,N'销售-查询',10),
(1,N'销售-审核',11),
(1,N'销售-作废',12),
(1,N'销售-红冲',13),
(1,N'销售-打印',14),
(1,N'销售-导出Excel',15),
(1,N'销售退货-查询',16),
(1,N'销售退货-审核',17),
(1,N'销售退货-作废',18),
(1,N'销售退货-红冲',19),
(1,N'销售退货-打印',20),
(1,N'销售退货-导出Excel',21),
(1,N'POS端销售-查询',22),
(1,N'POS端销售-审核',23),
(1,N'POS端销售-作废',24),
(1,N'POS端销售-红冲',25),
(1,N'POS端管理-查询',26),
(1,N'库存查询-查询',27),
(1,N'库存查询-导出Excel',28),
(1,N'库存查询-进货价',29),
(1,N'库存调拨-查询',30),
(1,N'库存调拨-开单',31),
(1,N'库存调拨-审核',32),
(1,N'库存调拨-作废',33),
(1,N'库存调拨-红冲',34),
(1,N'库存调拨-打印',35),
(1,N'库存报警-查询',36),
(1,N'库存报警-导出Excel',37),
(1,N'财务管理-查询',38),
(1,N'财务管理-添加',39),
(1,N'财务管理-审核',40),
(1,N'财务管理-作废',41),
(1,N'财务管理-红冲',42),
(1,N'财务管理-导出Excel',43),
(1,N'财务类别管理-查询',44),
(1,N'财务类别管理-修改',45),
(1,N'财务类别管理-删除',46),
(1,N'应收账务-查询',47),
(1,N'应收账务-收款',48),
(1,N'银行管理-添加',49),
(1,N'产品基本信息-查询',50),
(1,N'产品基本信息-删除',51),
(1,N'产品基本信息-复制',52),
(1,N'产品类别管理-查询',53),
(1,N'产品类别管理-添加',54),
(1,N'产品类别管理-修改',55),
(1,N'产品类别管理-删除',56),
(1,N'基本单位管理-查询',57),
(1,N'基本单位管理-添加',58),
(1,N'基本单位管理-删除',59),
(1,N'来往单位管理-修改',60),
(1,N'来往单位管理-导出Excel',61),
(1,N'来往单位类别管理-查询',62),
(1,N'来往单位类别管理-添加',63),
(1,N'来往单位类别管理-删除',64),
(1,N'仓库管理-查询',65),
(1,N'仓库管理-添加',66),
(1,N'仓库管理-修改',67),
(1,N'仓库管理-删除',68),
(1,N'仓库类别管理-查询',69),
(1,N'仓库类别管理-添加',70),
(1,N'仓库类别管理-修改',71),
(1,N'仓库类别管理-删除',72),
(1,N'部门管理-查询',73),
(1,N'部门管理-添加',74),
(1,N'部门管理-修改',75),
(1,N'部门管理-删除',76),
(1,N'员工管理-查询',77),
(1,N'员工管理-修改',78),
(1,N'员工管理-删除',79),
(1,N'员工管理-导出Excel',80),
(1,N'每日经营状况-查询',81),
(1,N'模板管理-查询',82),
(1,N'模板管理-添加',83),
(1,N'模板管理-修改',84),
(1,N'模板管理-删除',85),
(1,N'模板管理-复制',86),
(1,N'系统参数设置-修改',87),
(1,N'单据设置-修改',88),
(1,N'权限组管理-查询',89),
(1,N'权限组管理-添加',90),
(1,N'权限组管理-修改',91),
(1,N'权限组管理-删除',92),
(1,N'数据库-清空数据库',93),
(1,N'采购-审核',94),
(1,N'采购-作废',95),
(1,N'采购-红冲',96);

set identity_insert accountclass on;
insert into accountclass (id,[全称],[拼音码],[编码],[上级],[删除],[修改]) values
(1,N'收入类',N'srl',N'1',0,0,0),
(2,N'支出类',N'zcl',N'2',0,0,0),
(3,N'销售单',N'xsd',N'3',1,0,0),
(4,N'销售退货单',N'xsthd',N'4',2,0,0),
(5,N'采购退货单',N'cgthd',N'5',1,0,0),
(6,N'采购单',N'cgd',N'6',2,0,0),
(8,N'销售单欠款',N'xsdqk',N'8',1,0,0),
(9,N'采购单欠款',N'cgdqk',N'9',2,0,0),
(10,N'POS销售单',N'posxsd',N'10',1,0,0),
(11,N'其它收入',N'qtsr',N'11',1,1,1),
(12,N'日常费用',N'rcfy',N'12',2,1,1);
set identity_insert accountclass off;

insert into pagesSize ([每页大小],[默认]) values
(10,0),
(15,1),
(20,0),
(30,0),
(50,0);

insert into listSet ([单据类型],[单据标识],[分隔符1],[日期格式],[分隔符2],[流水号格式],[流水号],[流水号清零方式]) values
(N'库存调拨',N'DB',N'-',N'yyyyMMdd',N'-',4,0,N'day'),
(N'POS端',N'POS',N'-',N'yyyyMMdd',N'-',4,0,N'day'),
(N'采购入库',N'CG',N'-',N'yyyyMMdd',N'-',4,0,N'day'),
(N'销售产品',N'XS',N'-',N'yyyyMMdd',N'-',4,0,N'day'),
(N'销售退货',N'XT',N'-',N'yyyyMMdd',N'-',4,0,N'day'),
(N'采购退货',N'CT',N'-',N'yyyyMMdd',N'-',4,0,N'day');

insert into TableSet ([表名],[字段名],[显示名],[显示宽度],[是否显示],[排序],[允许修改]) values
(N'receipts',N'单号',N'单号',130,1,1,0),
(N'receipts',N'制单时间',N'制单时间',80,1,2,1),
(N'receipts',N'往来单位',N'往来单位',120,1,3,1),
(N'receipts',N'入货仓库',N'入货仓库',80,1,4,1),
(N'receipts',N'成交金额',N'成交金额',80,1,5,1),
(N'receipts',N'付款金额',N'付款金额',80,1,6,1),
(N'receipts',N'付款日期',N'付款日期',80,1,7,1),
(N'receipts',N'支付银行',N'支付银行',80,1,8,1),
(N'receipts',N'业务员',N'业务员',60,1,9,1),
(N'receipts',N'制单人',N'制单人',60,1,10,1),
(N'receipts',N'补单',N'补单',40,1,11,1),
(N'receipts',N'备注',N'备注',120,1,12,1),
(N'receipts',N'状态',N'状态',40,1,13,0),
(N'expense',N'单号',N'单号',130,1,1,0),
(N'expense',N'制单时间',N'制单时间',80,1,2,1),
(N'expense',N'往来单位',N'往来单位',120,1,3,1),
(N'expense',N'出货仓库',N'出货仓库',80,1,4,1),
(N'expense',N'成交金额',N'成交金额',80,1,5,1),
(N'expense',N'收款金额',N'收款金额',80,1,6,1),
(N'expense',N'收款日期',N'收款日期',80,1,7,1),
(N'expense',N'支付银行',N'收款银行',80,1,8,1),
(N'expense',N'业务员',N'业务员',60,1,9,1),
(N'expense',N'制单人',N'制单人',60,1,10,1),
(N'expense',N'补单',N'补单',40,1,11,1),
(N'expense',N'备注',N'备注',120,1,12,1),
(N'expense',N'状态',N'状态',40,1,13,0),
(N'flitting',N'单号',N'单号',130,1,1,0),
(N'flitting',N'制单日期',N'制单日期',80,1,2,1),
(N'flitting',N'调出仓库',N'调出仓库',80,1,3,1),
(N'flitting',N'调入仓库',N'调入仓库',80,1,4,1),
(N'flitting',N'业务员',N'业务员',60,1,5,1),
(N'flitting',N'制单人',N'制单人',60,1,6,1),
(N'flitting',N'补单',N'补单',40,1,7,1),
(N'flitting',N'备注',N'备注',150,1,8,1),
(N'flitting',N'状态',N'状态',40,1,9,0),
(N'flittingwarn',N'商品名',N'商品名称',150,1,1,1),
(N'flittingwarn',N'条形码',N'条形码',110,1,2,1),
(N'flittingwarn',N'编码',N'编码',80,1,3,1),
(N'flittingwarn',N'所在仓库',N'所在仓库',100,1,4,1),
(N'flittingwarn',N'数量',N'数量',60,1,5,0),
(N'stock',N'商品ID',N'商品名称',150,1,1,0),
(N'stock',N'商品类别',N'商品类别',80,1,2,1),
(N'stock',N'仓库',N'仓库',80,1,3,1),
(N'stock',N'条形码',N'条形码',110,1,4,1),
(N'stock',N'编码',N'编码',80,1,5,1),
(N'stock',N'规格',N'规格',80,1,6,1),
(N'stock',N'单位',N'单位',70,1,7,0),
(N'stock',N'数量',N'数量',60,1,8,0),
(N'stock',N'进货价',N'进货价',180,1,9,1),
(N'stock',N'总价',N'总价',80,1,10,1),
(N'productBase',N'商品名称',N'商品名称',150,1,1,0),
(N'productBase',N'商品类别',N'商品类别',80,1,2,1),
(N'productBase',N'单位',N'单位',70,1,3,1),
(N'productBase',N'条形码',N'条形码',110,1,4,1),
(N'productBase',N'编码',N'编码',80,1,5,1),
(N'productBase',N'规格',N'规格',80,1,6,1),
(N'productBase',N'拼音码',N'拼音码',60,1,7,1),
(N'productBase',N'停用',N'停用',40,1,8,1),
(N'pos',N'单号',N'单号',130,1,1,0),
(N'pos',N'销售时间',N'销售时间',130,1,2,1),
(N'pos',N'POS端编码',N'POS端编码',70,1,3,1),
(N'pos',N'出货仓库',N'出货仓库',80,1,4,1),
(N'pos',N'销售员',N'销售员',60,1,5,1),
(N'pos',N'销售金额',N'销售金额',70,1,6,1),
(N'pos',N'现金账户',N'现金账户',80,1,7,1),
(N'pos',N'现金支付数',N'现金支付',70,1,8,1),
(N'pos',N'银行卡账户',N'银行卡账户',80,1,9,1),
(N'pos',N'银行支付数',N'银行卡支付',70,1,10,1),
(N'pos',N'状态',N'状态',40,1,11,0),
(N'posm',N'POS机名称',N'POS机名称',100,1,1,1),
(N'posm',N'编码',N'编码',70,1,2,1),
(N'posm',N'出货仓库',N'出货仓库',80,1,3,1),
(N'posm',N'默认业务员',N'默认业务员',70,1,4,1),
(N'posm',N'现金支付方式',N'现金支付方式',80,1,5,1),
(N'posm',N'银行卡支付方式',N'银行卡支付方式',80,1,6,1),
(N'posm',N'立即审核',N'立即审核',60,1,7,1),
(N'posm',N'备注',N'备注',120,1,8,1),
(N'account',N'操作时间',N'操作时间',130,1,1,1),
(N'account',N'大类',N'大类',50,1,2,1),
(N'account',N'账务类别',N'账务类别',80,1,3,1),
(N'account',N'银行账户',N'银行账户',80,1,4,1),
(N'account',N'金额',N'金额',80,1,5,1),
(N'account',N'操作用户',N'操作用户',60,1,6,1),
(N'account',N'单号',N'单号',130,1,7,1),
(N'account',N'备注',N'备注',180,1,8,1),
(N'account',N'状态',N'状态',40,1,9,0),
(N'collect',N'客户名称',N'客户名称',150,1,1,0),
(N'collect',N'联系人',N'联系人',70,1,2,1),
(N'collect',N'移动电话',N'移动电话',100,1,3,1),
(N'collect',N'固定电话',N'固定电话',100,1,4,1),
(N'collect',N'应收金额',N'应收金额',90,1,5,0),
(N'collect',N'单据列表',N'单据列表',70,1,6,0),
(N'supplier',N'全称',N'全称',150,1,1,0),
(N'supplier',N'类别',N'类别',80,1,2,1),
(N'supplier',N'联系人',N'联系人',70,1,3,1),
(N'supplier',N'移动电话',N'移动电话',100,1,4,1),
(N'supplier',N'固定电话',N'固定电话',100,1,5,1),
(N'supplier',N'地址',N'地址',150,1,6,1),
(N'supplier',N'累计应收款',N'累计应收款',80,1,7,1),
(N'supplier',N'累计应付款',N'累计应付款',80,1,8,1),
(N'users',N'账号',N'账号',80,1,1,0),
(N'users',N'编码',N'编码',60,1,2,1),
(N'users',N'所属部门',N'所属部门',80,1,3,1),
(N'users',N'权限组',N'权限组',80,1,4,1),
(N'users',N'性别',N'性别',40,1,5,1),
(N'users',N'移动电话',N'移动电话',100,1,6,1),
(N'users',N'允许登录',N'允许登录',60,1,7,1),
(N'template',N'单据类型',N'单据类型',100,1,1,0),
(N'template',N'模板名称',N'模板名称',200,1,2,1),
(N'template',N'默认',N'默认',40,1,3,1);

insert into template ([单据类型],[模板名称],[模板内容],[默认],[修改],[删除]) values
(N'库存调拨',N'默认库存调拨单',N'<div style="font-size:12px"><h3 align="center">库存调拨单</h3><table width="100%" cellspacing="0" cellpadding="3"><tr><td>单号：{list_单号}</td><td>制单日期：{list_制单日期}</td><td>单据ID：{list_ID}</td></tr><tr><td>调出仓库：{list_调出仓库}</td><td>调入仓库：{list_调入仓库}</td><td>业务员：{list_业务员}</td></tr></table><table width="100%" border="1" cellspacing="0" cellpadding="3"><tr><th>商品名称</th><th>编码</th><th>条形码</th><th>单位</th><th>规格</th><th>原成本价</th><th>调拨单价</th><th>数量</th><th>调拨差价</th><th>备注</th></tr>{start_读取数据}<tr><td>{detail_商品名称}</td><td>{detail_编码}</td><td>{detail_条形码}</td><td>{detail_单位}</td><td>{detail_规格}</td><td>{detail_原成本价}</td><td>{detail_调拨单价}</td><td>{detail_数量}</td><td>{detail_调拨差价}</td><td>{detail_备注}</td></tr>{end_读取数据}<tr><td>合计</td><td></td><td></td><td></td><td></td><td></td><td></td><td>{statistics_总数量}</td><td>{statistics_总差价}</td><td></td></tr></table><table width="100%" cellspacing="0" cellpadding="3"><tr><td>差价大写：{statistics_大写总差价}</td><td>制单人：{list_制单人}</td><td>备注：{list_备注}</td></tr></table></div>',1,1,0),
(N'销售产品',N'默认销售单',N'<div style="font-size:12px"><h3 align="center">销售单</h3><table width="100%" cellspacing="0" cellpadding="3"><tr><td>单号：{list_单号}</td><td>制单日期：{list_制单时间}</td><td>客户：{list_往来单位}</td></tr><tr><td>出货仓库：{list_出货仓库}</td><td>业务员：{list_业务员}</td><td>制单人：{list_制单人}</td></tr></table><table width="100%" border="1" cellspacing="0" cellpadding="3"><tr><th>商品名称</th><th>编码</th><th>条形码</th><th>单位</th><th>规格</th><th>单价</th><th>数量</th><th>折扣率</th><th>折后单价</th><th>小计</th><th>备注</th></tr>{start_读取数据}<tr><td>{detail_商品名称}</td><td>{detail_编码}</td><td>{detail_条形码}</td><td>{detail_单位}</td><td>{detail_规格}</td><td>{detail_单价}</td><td>{detail_数量}</td><td>{detail_折扣率}</td><td>{detail_折后单价}</td><td>{detail_小计}</td><td>{detail_备注}</td></tr>{end_读取数据}<tr><td>合计</td><td></td><td></td><td></td><td></td><td></td><td>{statistics_总数量}</td><td></td><td></td><td>{statistics_总金额}</td><td></td></tr></table><table width="100%" cellspacing="0" cellpadding="3"><tr><td>合计金额大写：{statistics_大写总金额}</td><td>成交金额：{list_成交金额}</td><td>整单折扣：{list_整单折扣}</td></tr><tr><td>收款金额：{list_收款金额}</td><td>收款日期：{list_收款日期}</td><td>结算账户：{list_支付银行}</td></tr><tr><td>备注：{list_备注}</td><td>单据ID：{list_ID}</td><td>签字：</td></tr></table></div>',1,1,0),
(N'采购退货',N'默认采购退货单',N'<div style="font-size:12px"><h3 align="center">采购退货单</h3><table width="100%" cellspacing="0" cellpadding="3"><tr><td>单号：{list_单号}</td><td>制单日期：{list_制单时间}</td><td>供货商：{list_往来单位}</td></tr><tr><td>出货仓库：{list_出货仓库}</td><td>业务员：{list_业务员}</td><td>制单人：{list_制单人}</td></tr></table><table width="100%" border="1" cellspacing="0" cellpadding="3"><tr><th>商品名称</th><th>编码</th><th>条形码</th><th>单位</th><th>规格</th><th>单价</th><th>数量</th><th>折扣率</th><th>折后单价</th><th>小计</th><th>备注</th></tr>{start_读取数据}<tr><td>{detail_商品名称}</td><td>{detail_编码}</td><td>{detail_条形码}</td><td>{detail_单位}</td><td>{detail_规格}</td><td>{detail_单价}</td><td>{detail_数量}</td><td>{detail_折扣率}</td><td>{detail_折后单价}</td><td>{detail_小计}</td><td>{detail_备注}</td></tr>{end_读取数据}<tr><td>合计</td><td></td><td></td><td></td><td></td><td></td><td>{statistics_总数量}</td><td></td><td></td><td>{statistics_总金额}</td><td></td></tr></table><table width="100%" cellspacing="0" cellpadding="3"><tr><td>合计金额大写：{statistics_大写总金额}</td><td>成交金额：{list_成交金额}</td><td>整单折扣：{list_整单折扣}</td></tr><tr><td>收款金额：{list_收款金额}</td><td>收款日期：{list_收款日期}</td><td>结算账户：{list_支付银行}</td></tr><tr><td>备注：{list_备注}</td><td>单据ID：{list_ID}</td><td>签字：</td></tr></table></div>',1,1,0),
(N'采购入库',N'默认采购入库单',N'<div style="font-size:12px"><h3 align="center">采购入库单</h3><table width="100%" cellspacing="0" cellpadding="3"><tr><td>单号：{list_单号}</td><td>制单日期：{list_制单时间}</td><td>供货商：{list_往来单位}</td></tr><tr><td>入货仓库：{list_入货仓库}</td><td>业务员：{list_业务员}</td><td>制单人：{list_制单人}</td></tr></table><table width="100%" border="1" cellspacing="0" cellpadding="3"><tr><th>商品名称</th><th>编码</th><th>条形码</th><th>单位</th><th>规格</th><th>单价</th><th>数量</th><th>折扣率</th><th>折后单价</th><th>小计</th><th>备注</th></tr>{start_读取数据}<tr><td>{detail_商品名称}</td><td>{detail_编码}</td><td>{detail_条形码}</td><td>{detail_单位}</td><td>{detail_规格}</td><td>{detail_单价}</td><td>{detail_数量}</td><td>{detail_折扣率}</td><td>{detail_折后单价}</td><td>{detail_小计}</td><td>{detail_备注}</td></tr>{end_读取数据}<tr><td>合计</td><td></td><td></td><td></td><td></td><td></td><td>{statistics_总数量}</td><td></td><td></td><td>{statistics_总金额}</td><td></td></tr></table><table width="100%" cellspacing="0" cellpadding="3"><tr><td>合计金额大写：{statistics_大写总金额}</td><td>成交金额：{list_成交金额}</td><td>整单折扣：{list_整单折扣}</td></tr><tr><td>付款金额：{list_付款金额}</td><td>付款日期：{list_付款日期}</td><td>结算账户：{list_支付银行}</td></tr><tr><td>备注：{list_备注}</td><td>单据ID：{list_ID}</td><td>签字：</td></tr></table></div>',1,1,0),
(N'销售退货',N'默认销售退货单',N'<div style="font-size:12px"><h3 align="center">销售退货单</h3><table width="100%" cellspacing="0" cellpadding="3"><tr><td>单号：{list_单号}</td><td>制单日期：{list_制单时间}</td><td>客户：{list_往来单位}</td></tr><tr><td>入货仓库：{list_入货仓库}</td><td>业务员：{list_业务员}</td><td>制单人：{list_制单人}</td></tr></table><table width="100%" border="1" cellspacing="0" cellpadding="3"><tr><th>商品名称</th><th>编码</th><th>条形码</th><th>单位</th><th>规格</th><th>单价</th><th>数量</th><th>折扣率</th><th>折后单价</th><th>小计</th><th>备注</th></tr>{start_读取数据}<tr><td>{detail_商品名称}</td><td>{detail_编码}</td><td>{detail_条形码}</td><td>{detail_单位}</td><td>{detail_规格}</td><td>{detail_单价}</td><td>{detail_数量}</td><td>{detail_折扣率}</td><td>{detail_折后单价}</td><td>{detail_小计}</td><td>{detail_备注}</td></tr>{end_读取数据}<tr><td>合计</td><td></td><td></td><td></td><td></td><td></td><td>{statistics_总数量}</td><td></td><td></td><td>{statistics_总金额}</td><td></td></tr></table><table width="100%" cellspacing="0" cellpadding="3"><tr><td>合计金额大写：{statistics_大写总金额}</td><td>成交金额：{list_成交金额}</td><td>整单折扣：{list_整单折扣}</td></tr><tr><td>退款金额：{list_付款金额}</td><td>退款日期：{list_付款日期}</td><td>结算账户：{list_支付银行}</td></tr><tr><td>备注：{list_备注}</td><td>单据ID：{list_ID}</td><td>签字：</td></tr></table></div>',1,1,0);
