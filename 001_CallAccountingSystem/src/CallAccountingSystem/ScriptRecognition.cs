namespace CallAccountingSystem
{
}
