# ERP 100 LE: run in the install folder; records the installed version ($1).
echo "ERP $1" > ERP100/Apl/ERP.version
