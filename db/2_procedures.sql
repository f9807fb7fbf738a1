-- Stored procedures: bodies in PostgreSQL's SQL with the parameters by their @names.
create procedure CorporateActionCheckforSecondTime @compID varchar(10), @segment int, @productID varchar(10),
    @ISinNew varchar(12), @ISinOld varchar(12), @account varchar(20), @finyear varchar(10), @date datetime,
    @AdjType varchar(1)
as
select case when exists (select 1 from Trans_DematDelivery where EntryType = 'C' || @AdjType::text
    and CompanyID = @compID and SegmentID = @segment and ProductID = @productID and ISIN in (@ISinNew, @ISinOld)
    and OwnAccount = @account and FinYear = @finyear and RecordDate = @date) then 1 else 2 end
go
-- Table 0: a row per customer holding the ISIN in the account up to the date, with the new quantity (split)
-- or bonus (Adj) at @rate1/@rate2 in whole shares and the fraction left; table 1: total bonus, total quantity.
create procedure CorporateActionAdjShow @fromdate datetime, @segment int, @Companyid varchar(10),
    @Finyear varchar(10), @productid varchar(10), @accountid varchar(20), @ISIN varchar(12), @rate1 decimal,
    @rate2 decimal, @Type varchar(1)
as
create temp table adjshow on commit drop as
select CustomerID, BranchID, SettNumber, SettType, Qty, floor(Qty * r) as Adj, round(Qty * r - floor(Qty * r), 4) as Excess
from (select Customer as CustomerID, Branch as BranchID, SettNumber, SettType, sum(QtyIn - QtyOut) as Qty,
    @rate1::numeric / @rate2::numeric as r
    from Trans_DematDelivery where CompanyID = @Companyid and SegmentID = @segment and FinYear = @Finyear
    and ProductID = @productid and OwnAccount = @accountid and ISIN = @ISIN and TranDate <= @fromdate
    group by Customer, Branch, SettNumber, SettType having sum(QtyIn - QtyOut) > 0) h;
select CustomerID, BranchID, SettNumber, SettType, Qty, Adj, Adj as NewQty, Excess from adjshow order by CustomerID;
select coalesce(sum(Adj), 0), coalesce(sum(Qty), 0) from adjshow
go
-- Writes the rows of the XML: out of the old ISIN for QtyOld, into the new ISIN for QtyNew ('a' marks the side
-- that a row leaves empty).
create procedure CorporateActionAdjustment @ActionAdjData text, @createuser int, @finyear varchar(10),
    @compID varchar(10), @date datetime, @segment int, @Type varchar(2), @TranDate datetime, @ExDate datetime,
    @ExSegmentID int
as
insert into Trans_DematDelivery (Customer, Branch, ProductID, ISIN, QtyIn, QtyOut, OwnAccount, SettNumber, SettType,
    TranDate, RecordDate, ExDate, EntryType, CompanyID, SegmentID, ExSegmentID, FinYear, CreateUser)
select x.CustomerID, x.BranchID, x.ProductID, case when x.ISINOld = 'a' then x.ISINNew else x.ISINOld end, x.QtyNew,
    x.QtyOld, case when x.OwnAccSource = 'a' then x.OwnAccTarget else x.OwnAccSource end,
    case when x.SettlementNumberS = 'a' then x.SettlementNumberT else x.SettlementNumberS end,
    case when x.SettlementTypeS = 'a' then x.SettlementTypeT else x.SettlementTypeS end,
    @TranDate, @date, @ExDate, @Type, @compID, @segment, @ExSegmentID, @finyear, @createuser
from xmltable('/NewDataSet/Table1' passing xmlparse(document @ActionAdjData::text)
    columns CustomerID text path 'CustomerID', BranchID text path 'BranchID', ProductID text path 'ProductID',
    ISINOld text path 'ISINOld', QtyOld numeric path 'QtyOld', OwnAccSource text path 'OwnAccSource',
    ISINNew text path 'ISINNew', QtyNew numeric path 'QtyNew', OwnAccTarget text path 'OwnAccTarget',
    SettlementNumberS text path 'SettlementNumberS', SettlementTypeS text path 'SettlementTypeS',
    SettlementNumberT text path 'SettlementNumberT', SettlementTypeT text path 'SettlementTypeT') x
go
create procedure CorporateActionDelete @compID varchar(10), @segment int, @productID varchar(10),
    @ISinNew varchar(12), @ISinOld varchar(12), @account varchar(20), @finyear varchar(10), @date datetime,
    @createuser int, @AdjType varchar(1)
as
delete from Trans_DematDelivery where EntryType = 'C' || @AdjType::text and CompanyID = @compID
    and SegmentID = @segment and ProductID = @productID and ISIN in (@ISinNew, @ISinOld) and OwnAccount = @account
    and FinYear = @finyear and RecordDate = @date
go
create procedure IPFTChargeInsert @IPFTCharge_CompanyID varchar(10), @IPFTCharge_ExchangeSegmentID int,
    @IPFTCharge_DateFrom datetime, @IPFTCharge_ApplicableFor varchar(10), @IPFTCharge_Rate decimal,
    @IPFTCharge_GnAcCode varchar(20), @IPFTCharge_GnAcCodeST varchar(20), @IPFTCharge_SbAcCode varchar(20),
    @IPFTCharge_SbAcCodeST varchar(20), @IPFTCharge_STApplicable varchar(5), @IPFTCharge_CreateUser int,
    @IPFTCharge_CreateDate datetime, @IPFTCharge_ModifyUser varchar(10), @IPFTCharge_ChargeGroupID varchar(20),
    @IPFTCharge_OptRate decimal
as
insert into Config_IPFTCharge (IPFTCharge_CompanyID, IPFTCharge_ExchangeSegmentID, IPFTCharge_DateFrom,
    IPFTCharge_ApplicableFor, IPFTCharge_Rate, IPFTCharge_GnAcCode, IPFTCharge_GnAcCodeST, IPFTCharge_SbAcCode,
    IPFTCharge_SbAcCodeST, IPFTCharge_STApplicable, IPFTCharge_CreateUser, IPFTCharge_CreateDate,
    IPFTCharge_ModifyUser, IPFTCharge_ChargeGroupID, IPFTCharge_RateOPT)
values (@IPFTCharge_CompanyID, @IPFTCharge_ExchangeSegmentID, @IPFTCharge_DateFrom, @IPFTCharge_ApplicableFor,
    @IPFTCharge_Rate, @IPFTCharge_GnAcCode, @IPFTCharge_GnAcCodeST, @IPFTCharge_SbAcCode, @IPFTCharge_SbAcCodeST,
    @IPFTCharge_STApplicable, @IPFTCharge_CreateUser, @IPFTCharge_CreateDate, @IPFTCharge_ModifyUser,
    @IPFTCharge_ChargeGroupID, @IPFTCharge_OptRate)
