-- Schema of the delivery admin site (SQL Server).
create table tbl_branch (
    branch_id int identity(1,1) primary key,
    branch_name nvarchar(100),
    last_oid int,
    last_cid int,
    last_rid int,
    printen int,
    printname nvarchar(100),
    printip nvarchar(50)
);
create table shop (
    shopname nvarchar(100),
    shopno nvarchar(50),
    username nvarchar(50),
    pass nvarchar(50),
    branchid int
);
create table tbl_city (
    city_id int identity(1,1) primary key,
    city_name nvarchar(100)
);
create table tbl_area (
    area_id int identity(1,1) primary key,
    area_name nvarchar(100),
    city_id int
);
create table tbl_brancharea (
    brancharea_id int identity(1,1) primary key,
    brancharea_name nvarchar(100),
    branch_id int
);
create table branch_concat (
    bcid int identity(1,1) primary key,
    area_id int,
    brancharea_id int,
    branch_id int,
    min_delivery decimal(10,2),
    delivery_charge decimal(10,2),
    delivery_time nvarchar(50)
);
create table Category (
    catid int identity(1,1) primary key,
    catname nvarchar(100),
    branchid int,
    Isdeal int
);
create table Deals (
    did int identity(1,1) primary key,
    dealname nvarchar(100),
    price decimal(10,2),
    description nvarchar(1000) default '',
    Isavailable int,
    branch_id int
);
create table deal_opt (
    optid int identity(1,1) primary key,
    optionA nvarchar(100),
    optionB nvarchar(100),
    branch_id int
);
create table deal_concat (
    catid int,
    did int,
    optid int
);
create table Subcategory (
    subcatid int identity(1,1) primary key,
    subcatname nvarchar(100),
    branch_id int
);
create table Item (
    itemid int identity(1,1) primary key,
    itemname nvarchar(100),
    description nvarchar(1000),
    branch_id int
);
create table Unit (
    unitid int identity(1,1) primary key,
    unitsize nvarchar(50),
    price decimal(10,2),
    available int,
    branch_id int
);
create table Concat (
    catid int,
    subcatid int,
    itemid int,
    unitid int
);
